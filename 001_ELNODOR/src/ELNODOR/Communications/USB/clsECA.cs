/*
 * Reassembles multi-report USB messages into one buffer and raises DataAvailableEvent when a
 * message is complete; it also writes output reports with an overlapped write that waits up to one
 * second. ProcessUSBData walks the input buffer in 65-byte reports. In each report, byte 1 holds a
 * message ID, byte 2 a part number, and the 62 bytes from byte 3 hold payload. Part 0 starts a
 * message and fixes its length from bit 128 of the ID. Later parts must arrive in order with the
 * same ID, or the message in progress is dropped.
 */
using System;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;


namespace ELNODOR.Communications.USB
{
    public class ECAUSB : TQUSB
    {
        /// <summary>
        /// data is the shared reassembly buffer, passed by reference; totalBytes says how much of
        /// it is valid, and twoSeries mirrors bit 128 of the message ID.
        /// </summary>
        public delegate void ECAUSBDataDelegate(ref Byte[] data, int totalBytes, bool twoSeries);
        public event ECAUSBDataDelegate DataAvailableEvent;
        public const int samples = 720;
        const byte bytesUsbOutReport = 16;
        byte txByte = 0x01;
        /// <summary>
        /// Sized for the larger 2884-byte message; shorter messages use only the first 1444 bytes.
        /// </summary>
        Byte[] combinedReports = new Byte[2884];
        int maxPart = -1;
        int nextPart = -1;
        int totalBytes = 1444;

        public ECAUSB(IntPtr handle, short vendorID, short productID) : base(handle, vendorID, productID, 65)
        {
        }

        public byte UsbTxVal { get => TxByte; set => TxByte = value; }

        protected override void ProcessUSBData(int bytesRead)
        {
            int bufPointer;
            int msgPt = -1;
                      
            for (bufPointer = 0; bytesRead > 0; bytesRead -= 65, bufPointer += 65) {
                lock (this) {
                    // Re-checked under a lock for every report, so clearing collectReports or the
                    // read handle stops assembly midway and discards the partial message.
                    doNotReadUSB = !((ReadHandle != null) && collectReports);
                }
                if (doNotReadUSB) {
                    // If we need to abort reading.
                    CombinedMessageID = -1;
                    return;
                }

                int messageID = inputReportBuffer[bufPointer + 1];
                
                msgPt = inputReportBuffer[bufPointer + 2];
                if (msgPt == 0) {
                    // It's the first part of a message 
                    Array.Copy(inputReportBuffer, bufPointer + 3, combinedReports, 0, 62);
                    nextPart = 1;
                    CombinedMessageID = messageID;

                    if ((messageID & 128) > 0) {
                        totalBytes = 2884;
                    } else {
                        totalBytes = 1444;
                    }
                    // maxPart is the index of the last part. 1444/62 is 23 with 18 bytes left
                    // over, so parts run 0 to 23 and the last carries 18 bytes; 2884 gives 46 with
                    // 32 left over. An exact multiple would leave an empty final part, hence the
                    // minus one.
                    maxPart = totalBytes / 62;
                    if (totalBytes % 62 == 0) {
                        maxPart -= 1;
                    }
                } else {
                    if ((msgPt != nextPart) || (CombinedMessageID != messageID)) {
                        // We've lost some part of a message. 
                        // If we've had a high speed/low speed mix up (unlikely) this will recover us anyway.
                        if (CombinedMessageID != -1) {
                            // Reported once per lost message; later stray parts find
                            // CombinedMessageID already at -1 and are ignored until a new part 0
                            // arrives.
                            CombinedMessageID = -1;
                            System.Diagnostics.Trace.WriteLine("Incomplete USB message");
                        }
                    } else {
                        int index = msgPt * 62;
                        if (msgPt == maxPart) {
                            // Only the remaining bytes are copied, so nothing is written past
                            // totalBytes.
                            Array.Copy(inputReportBuffer, bufPointer + 3, combinedReports, index, totalBytes - (msgPt * 62));
                            CombinedMessageID = -1;
                            nextPart = -1;
                            // Handlers get the buffer itself, so they must use or copy the data
                            // before the next message overwrites it.
                            DataAvailableEvent?.Invoke(ref combinedReports, totalBytes, (messageID & 128) > 0);
                        } else {
                            Array.Copy(inputReportBuffer, bufPointer + 3, combinedReports, index, 62);
                            nextPart += 1;
                        }
                    }
                }
            }
        }

        unsafe protected bool TransmitUSBReport(SafeFileHandle handle, ref byte[] outputReportBuffer)
        {
            ManualResetEvent wr_event = new(false);
            NativeOverlapped* wrp;
            Overlapped wr = new()
            {
                EventHandleIntPtr = wr_event.Handle
            };
            // UnsafePack pins the buffer and yields the native overlapped structure tied to
            // wr_event, which the write signals when it completes.
            wrp = wr.UnsafePack(null, outputReportBuffer);
            uint bytesWritten = 0;
            int Result;
            int Err = 0;

            try {
                fixed (byte* p = outputReportBuffer) {
                    wr_event.Reset();
                    Result = WriteFile(handle, p, (uint)outputReportBuffer.Length, ref bytesWritten, wrp);
                }
                if (Result == 0) {
                    Err = Marshal.GetLastWin32Error();
                    // 997  ERROR_IO_PENDING - overlapped I/O operation is in progress
                    if (Err == 997) {
                        // Waits at most 1000 ms for the pending write; a timeout is raised as
                        // DMS2USBException.
                        bool success = wr_event.WaitOne(1000, false);
                        if (success) {
                            return true;
                        } else {
                            throw new DMS2USBException("USB transmit message timed out");
                        }
                    } else {
                        throw new DMS2USBException("WriteFile failed with Error:" + Err);
                    }
                } else
                // Write operation completed successfully.
                {
                    return true;
                }
            } finally {
                // These keep the handle, buffer and overlapped objects alive until the native
                // write can no longer be using them.
                GC.KeepAlive(handle);
                GC.KeepAlive(wr);
                GC.KeepAlive(wr_event);
                GC.KeepAlive(outputReportBuffer);
                GC.KeepAlive(bytesWritten);
                // A write still pending after the timeout may yet complete into the overlapped
                // structure, so only then is it kept.
                if (Err != 997 || wr_event.WaitOne(0)) {
                    Overlapped.Free(wrp);
                }
                wr_event.Dispose();
            }
        }
    }

    public class DMS2USBException : Exception
    {
        public DMS2USBException(string Message) : base(Message)
        {
        }
    }
}
