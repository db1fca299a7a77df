using System;
using System.Threading;

namespace Quanotra
{
    public class QuanotraInstance : IDisposable
    {
        public const uint MessageID = 0x7f58;

        private EventWaitHandle eventHandle;
        private bool running;
        private string windowText="";

        /// <summary>
        /// True when another instance already created the event
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return running;
            }
        }

        /// <summary>
        /// Constructor using an event name
        /// </summary>
        public QuanotraInstance(string eventName, string windowText)
        {
            try
            {
                
                this.windowText = windowText;

                bool createdNew;
                // The out flag is false when an event with this name already exists, which is how
                // a second copy detects the first; the event is never signalled, only its
                // existence matters.
                eventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, eventName, out createdNew);
                if (!createdNew)
                {
                    running = true;
                }
            }
            catch (UnauthorizedAccessException)
            {
                // The event exists, created by another copy under other access rights.
                running = true;
            }
            catch
            {
                // When the first attempt throws otherwise, IsRunning stays false; this retry only
                // tries to hold the event.
                try
                {
                    eventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, eventName);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Send a signal for showing the current handled window(form)
        /// </summary>
        public void Activate()
        {
            try
            {
                // Matches the exact title, so both copies must pass the same windowText.
                IntPtr handle = Win32.FindWindow(null, windowText);
                if (handle != IntPtr.Zero)
                {
                    // SendMessage blocks until the found window handles MessageID, so that window
                    // must react to this value.
                    Win32.SendMessage(handle, MessageID, (UIntPtr)0, IntPtr.Zero);
                    
                }
            }
            catch
            {
            }
        }

        public void Dispose()
        {
            try
            {
                if (eventHandle != null)
                {
                    // Closing drops this process's hold on the shared event.
                    eventHandle.Close();
                }
            }
            catch
            {
            }
        }

    }

}
