/*
 * Hosts the Shockwave Flash ActiveX control and turns left and right button presses into a
 * MouseClick event raised by the host instead of the movie, while every other window message
 * reaches the control. Handlers live in one delegate field that the add and remove accessors
 * update without locks.
 */
using System;
using System.Windows.Forms;
using AxShockwaveFlashObjects;

namespace ELNODOR.BRILELIN
{
    class Flash : AxShockwaveFlash
    {
        private System.EventHandler MouseClickEvent;

        internal new event System.EventHandler MouseClick
        {
            add
            {
                System.EventHandler evt = MouseClickEvent;
                System.EventHandler prevHandler;
                do
                {
                    prevHandler = evt;
                    System.EventHandler newHandler = (System.EventHandler)System.Delegate.Combine(prevHandler, value);
                    // If another thread changed the field since it was read, the loop retries with
                    // the newer value, so concurrent subscriptions are not lost.
                    evt = System.Threading.Interlocked.CompareExchange(ref MouseClickEvent, newHandler, prevHandler);
                }
                while (evt != prevHandler);
            }
            remove
            {
                System.EventHandler evt = MouseClickEvent;
                System.EventHandler prevHandler;
                do
                {
                    prevHandler = evt;
                    System.EventHandler newHandler = (System.EventHandler)System.Delegate.Remove(prevHandler, value);
                    evt = System.Threading.Interlocked.CompareExchange(ref MouseClickEvent, newHandler, prevHandler);
                }
                while (evt != prevHandler);
            }
        }

        protected override void WndProc(ref Message m)
        {
            // 0x201 and 0x204 are WM_LBUTTONDOWN and WM_RBUTTONDOWN; skipping base.WndProc means
            // the Flash control never sees these presses.
            if (m.Msg == 0x201 || m.Msg == 0x204)
            {
                if (MouseClickEvent != null)
                    MouseClickEvent(this, null);
            }
            else
            {
                base.WndProc(ref m);
            }
        }
    }
}
