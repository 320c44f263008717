/*
 * Runs glow blurs on background threads through one reference-counted instance shared by all
 * labels. Each read of Instance adds a reference, and each Release drops one. Items sit in one
 * locked list: EnqueueTask appends and may start more workers up to the processor count, and
 * EnqueueTaskFirst inserts at the head. Consume takes items from the head, blurs them, stores each
 * result in the item's BlurParams and signals it. A null item makes one worker exit.
 */
using System;
using System.Threading;
using System.Drawing;
using System.Collections;

namespace Pribetra.Win
{
    internal sealed class BlurTaskQueue
    {
		private static volatile BlurTaskQueue instance;
		private static object syncRoot = new Object();
		private static int refCount = 0;
		
		private BlurTaskQueue() 
		{
		    int procs = 1;

            try
            {
                procs = Environment.ProcessorCount;
            }
            catch
            {
                procs = 1;
            }
            // Only one worker starts here; EnqueueTask adds more, up to one per processor.
            maxThreads = procs;
            BlurTaskQueue.workers = new Thread[procs];
            workers[0] = new Thread(Consume);
            workers[0].IsBackground = true;
		    workers[0].Start();
		}
		
		/// <summary>
		/// Every get counts as a reference, so each read must be paired with a Release.
		/// </summary>
		internal static BlurTaskQueue Instance
		{
			get 
			{
				lock (syncRoot) 
				{
					if (instance == null)
						instance = new BlurTaskQueue();
					refCount++;
				}
				return instance;
			}
		}

		internal static void Release()
		{
			lock (syncRoot)
			{
				refCount--;
				
				// The last reference shuts the queue down. One null item per started worker goes
				// to the head, and each worker exits on the one it takes. All workers are joined
				// before leftover source bitmaps are disposed and the counters reset for a new
				// instance.
				if (refCount == 0)
				{
                    instance = null;
                    // Paused workers take no items, the exit items included.
                    lock (locker)
                    {
                        paused = false;
                    }
					int i;
                    for (i = 0; i < BlurTaskQueue.threadCount; i++)
					{
						BlurTaskQueue.EnqueueTaskFirst(null, null);
					}
                    for (i = 0; i < threadCount; i++)
                    {
                        Thread thread = BlurTaskQueue.workers[i];
					    if (thread != null && thread.IsAlive)
					    {
						    thread.Join();
					    }
					}
					foreach (BlurQueueItem bqi in BlurTaskQueue.taskQ)
					{
						if (bqi != null && bqi.srcBMP != null)
						{
							bqi.srcBMP.Dispose();
							bqi.srcBMP = null;
						}
					}
					BlurTaskQueue.taskQ.Clear();
                    BlurTaskQueue.threadCount = 1;
                    BlurTaskQueue.threadsWaiting = 0;
				}
                
			}
		}
		
		static object locker = new Object();
		static ArrayList taskQ = new ArrayList();
		static bool paused = false;
		static int threadsWaiting = 0;
        static int maxThreads;
        /// <summary>
        /// Starts at 1 for the worker the constructor launches.
        /// </summary>
        static int threadCount = 1;
        static Thread[] workers;

		internal void EnqueueTask(BlurQueueItem item) 
		{
			lock (locker)
			{
                if (item != null)
                {
                    // A worker is added when the queue, counting this item, would outnumber the
                    // workers. For example, with 4 processors, 1 worker and 1 queued item, 2 > 1
                    // starts a second worker. Null exit items never add one.
                    if (threadCount < maxThreads)
                    {
                        if (taskQ.Count + 1 > threadCount)
                        {
                            workers[threadCount] = new Thread(Consume);
                            workers[threadCount].IsBackground = true;
                            workers[threadCount].Start();
                            threadCount++;
                        }
                    }
                }
                BlurTaskQueue.taskQ.Add(item);
                Monitor.PulseAll(locker);
			}
		} 
		
		internal void PurgeTasks(HTMLLabel ctrl) 
		{
			lock (locker)
			{
				// Walks backwards so RemoveAt does not shift entries not yet checked. Removed
				// items' bitmaps are disposed here, since no worker will take them.
				for (int i = taskQ.Count - 1; i >= 0; i--)
				{
					BlurQueueItem bqi = (BlurQueueItem)taskQ[i];
					if (bqi != null && bqi.ctrl == ctrl)
					{
						taskQ.RemoveAt(i);
						if(bqi.srcBMP != null)
						{
							bqi.srcBMP.Dispose();
							bqi.srcBMP = null;
						}
					}
				}
			}
		} 
		
		internal static void EnqueueTaskFirst(BlurQueueItem task, HTMLLabel ctrl) 
		{
			if (task != null)
			{
				task.ctrl = ctrl;
			}
			lock (locker)
			{
				BlurTaskQueue.taskQ.Insert(0, task);
				Monitor.PulseAll(locker);
			}
		} 

        private void Consume() 
		{
            bool exitRequested = false;
			BlurQueueItem item = null;
			while (true) 
			{
				lock (locker) 
				{
                    item = null;

					// Wait releases the lock; the loop rechecks because being woken does not mean
					// an item is left or the queue is unpaused.
					while (taskQ.Count == 0 || paused) 
					{
						threadsWaiting++;
						Monitor.Wait(locker);
						threadsWaiting--;
					}

					if (taskQ.Count > 0 && !paused)
					{
						item = (BlurQueueItem)taskQ[0];
						taskQ.RemoveAt(0);
						exitRequested = item == null;
					}
				}

				if (exitRequested) 
				{
					return;
				}

				if (item != null)
				{
                    
					try
					{
						GaussianBlur gb = new GaussianBlur(item.blur.Radius);
						// A job without a source bitmap only signals completion.
						if (item.srcBMP == null)
						{
							item.blur.ThreadComplete.Set();
						}
						else
						{
							Bitmap bmp = gb.ProcessImageSingleColor(item.srcBMP, item.blur.BlurColor);
							item.blur.AddImage(bmp, item.key);
							item.blur.ThreadComplete.Set();
						}
					}
					finally
					{
						// The worker owns a taken item's source bitmap and disposes it even if the
						// blur throws.
						if(item.srcBMP != null)
						{
							item.srcBMP.Dispose();
							item.srcBMP = null;
						}
					}
				}
			}
            
		}

		
		/// <summary>
		/// Workers already blurring finish their item; the rest take none until Resume wakes them.
		/// </summary>
		internal void Pause() 
		{
			lock (locker)
			{
				paused = true;
			}
		}
		
		internal void Resume() 
		{
			lock (locker)
			{
				paused = false;
				Monitor.PulseAll(locker);
			}
		}
    }
}
