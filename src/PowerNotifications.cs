/*
 * Watches device power changes and a named message queue on a background thread and forwards each
 * to the Main form's UI thread. The constructor creates an unnamed queue registered for power
 * notifications and a named queue that another process can write to. It then prepares the
 * monitoring thread without starting it; Start runs it and Stop aborts it. The thread reports the
 * current power state once, then waits on both queues. It raises the LCD delegate when the on/off
 * state changes, and the plugin delegate on each plugin message.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace ticker_app {
    public class PowerNotifications {
         /// <summary>
         /// Matches the native message-queue options layout; dwSize must hold the marshalled size
         /// before each CreateMsgQueue call.
         /// </summary>
         public struct MsgQOptions
         {
             public uint dwSize;
             public uint dwFlags;
             public uint dwMaxMessages;
             public uint cbMaxMessage;
             public bool bReadAccess;
         };

        // import external functions
        [DllImport("coredll.dll")]
        private static extern System.IntPtr
            RequestPowerNotifications(System.IntPtr hMsgQ, uint Flags);

        [DllImport("coredll.dll")]
        private static extern uint
            WaitForSingleObject(System.IntPtr hHandle, int wait);
        [DllImport("coredll.dll")]
        private static extern uint
            WaitForMultipleObjects(int cnt, System.IntPtr[] hHandle, bool fWaitAll, int wait);

        [DllImport("coredll.dll")]
        private static extern System.IntPtr
            CreateMsgQueue(string name, ref MsgQOptions options);

        [DllImport("coredll.dll")]
        private static extern bool
            ReadMsgQueue(System.IntPtr hMsgQ, byte[] lpBuffer, uint cbBufSize, ref uint lpNumRead,
            int dwTimeout, ref uint pdwFlags);

        [DllImport("coredll.dll")]
        private static extern bool
            WriteMsgQueue(System.IntPtr hMsgQ, byte[] lpBuffer, uint cbDataSize, int dwTimeout, uint dwFlags);

        [DllImport("coredll.dll")]
        private static extern uint
            GetSystemPowerState(byte[] pBuffer, uint Length, ref uint pFlags);

        [DllImport("coredll.dll")]
        private static extern uint
            GetLastError();

        [DllImport("Coredll.dll")]
        public static extern bool CloseMsgQueue(
            System.IntPtr hMsgQ);

        System.IntPtr pnq = System.IntPtr.Zero;
        System.IntPtr pluginq = System.IntPtr.Zero;
        /// <summary>
        /// lcdOn is the state just read, and savedLcdOn is the last state reported to the form; a
        /// change is detected when they differ.
        /// </summary>
        public bool lcdOn = true;
        public bool savedLcdOn = true;
        const uint POWER_STATE_PASSWORD = 0x10000000;

        const uint POWER_STATE_ON = 0x00010000;

        const uint POWER_STATE_USERIDLE = 0x01000000;
        public const uint MSGQUEUE_ALLOW_BROKEN = 0x00000002;    // allow all message to empty the queue even they have been broken

        private Thread t;
        private Main parentForm;

        public PowerNotifications(Main inParentForm) {
            parentForm = inParentForm;
            MsgQOptions msgqopts = new MsgQOptions();

            msgqopts.dwFlags = 0;
            // Both queues hold up to 10 messages of at most 128 bytes, which matches the 128-byte
            // read buffer in MonitorLCD.
            msgqopts.dwMaxMessages = 10;
            msgqopts.cbMaxMessage = 128;
            msgqopts.bReadAccess = true;
            msgqopts.dwSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(msgqopts);

            // GetMsgQueue message queue
            pnq = CreateMsgQueue(null, ref msgqopts);


            // create MsgQueue for plugin event
            msgqopts.dwFlags = MSGQUEUE_ALLOW_BROKEN;
            msgqopts.dwMaxMessages = 10;
            msgqopts.cbMaxMessage = 128;
            msgqopts.bReadAccess = true;
            msgqopts.dwSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(msgqopts);
            // Because this queue is named, another process can open it by name, and any message it
            // writes wakes the loop below.
            pluginq = CreateMsgQueue("streqq", ref msgqopts);

            RequestPowerNotifications(pnq, 1);
            // The thread runs only after Start; as a background thread it does not hold the
            // process open at exit.
            t = new Thread(new ThreadStart(MonitorLCD));
            t.IsBackground = true;

        }

        public void Start() {
            t.Start();
        }

        public void Stop() {
            // Abort raises ThreadAbortException inside MonitorLCD, whose handler closes both
            // queues.
            t.Abort();
        }

        private void MonitorLCD()
        {
            byte[] buf = new byte[128];
            uint read = 0;
            uint state = 0;
            int timerInterval;
            uint WFMO;
            IntPtr[] poweratonce = new IntPtr[2] { pnq, pluginq };

            // may have missed first message -- check power state and dim time now
            GetSystemPowerState(buf, (uint)buf.Length, ref state);
            // Only the POWER_STATE_ON bit decides. With the screen on, the wait times out every
            // 1000 ms; otherwise -1 waits with no timeout.
            if ((state & POWER_STATE_ON) != 0)
            {  
                timerInterval = 1000;  
                lcdOn = savedLcdOn = true; 
            } else
            {  
                timerInterval = -1;  
                lcdOn = savedLcdOn = false; 
            }

            // reason code to handle event
            try {
                // Invoke runs the delegate on the form's UI thread and blocks until it returns.
                // This first report is sent whatever the state, so the form learns the starting
                // value. A disposed form is only logged here.
                parentForm.Invoke(parentForm.myDelegateLCDEvent, new Object[] { lcdOn });
            } catch (System.ObjectDisposedException) {
                System.Diagnostics.Debug.WriteLine("PowerNotifications:MonitorLCD: ObjectDisposedException");
            }

            System.Diagnostics.Debug.WriteLine("PowerNotifications:MonitorLCD: starting loop");

            try
            {
                while (true)
                {
                    // Returns 0 for a message on the power queue and 1 for the plugin queue. A
                    // timeout or failure matches no case, so the loop waits again.
                    WFMO = WaitForMultipleObjects(2, poweratonce, false, timerInterval);

                    switch (WFMO) {
                        // power queue event
                    case 0: 
                        // have gotten an event
                        ReadMsgQueue(pnq, buf, (uint)buf.Length, ref read, -1, ref state);
                        // The four bytes at offset 4 of the message are taken as the power flags.
                        // For example, bytes 00 00 01 00 there give 0x00010000, which sets
                        // POWER_STATE_ON.
                        uint val = ConvertByteArray(buf, 4);

                        // determine new state and timer interval requirements
                        if ((val & POWER_STATE_ON) != 0) {
                            timerInterval = 1000;
                            lcdOn = true;
                        }
                        else {
                            timerInterval = -1;
                            lcdOn = false;
                        }

                        // reason code to handle event
                        if (savedLcdOn != lcdOn) {
                            if (lcdOn) {
                                System.Diagnostics.Debug.WriteLine("PowerNotifications:MonitorLCD: LCD ON");
                            } else {
                                System.Diagnostics.Debug.WriteLine("PowerNotifications:MonitorLCD: LCD OFF");
                            }
                            try {
                                parentForm.Invoke(parentForm.myDelegateLCDEvent, new Object[] { lcdOn });
                            } catch (System.ObjectDisposedException) {
                                System.Diagnostics.Debug.WriteLine("PowerNotifications:MonitorLCD: ObjectDisposedException, exiting");
                                return;
                            }
                            savedLcdOn = lcdOn;
                        }
                        break;

                        // plugin event queue
                    case 1: 
                        // The plugin message is read only to empty the queue; its bytes are not
                        // examined.
                        ReadMsgQueue(pluginq, buf, (uint)buf.Length, ref read, -1, ref state);
                        System.Diagnostics.Debug.WriteLine("PowerNotifications:MonitorLCD: Plugin event received");

                        try {
                            // unlike lcd-event above, plugin-event has no specific handler
                            parentForm.Invoke(parentForm.myDelegatePluginEvent);
                        } catch (System.ObjectDisposedException) {
                            System.Diagnostics.Debug.WriteLine("PowerNotifications:MonitorLCD: ObjectDisposedException, exiting");
                            return;
                        }
                        break;
                    }
                }
            }
            catch(System.Threading.ThreadAbortException e)
            {
                CloseMsgQueue(pnq);
                CloseMsgQueue(pluginq);
                System.Diagnostics.Debug.WriteLine("PowerNotifications:Monitor LCD thread exiting, msg = " + e.Message);
            }
        }

        /// <summary>
        /// Builds a little-endian unsigned 32-bit value from the four bytes starting at offset,
        /// which must leave three more bytes inside the array. Bytes 0x10, 0x00, 0x01, 0x00 give
        /// 0x10 + 1*65536 = 0x00010010.
        /// </summary>
        private uint ConvertByteArray(byte[] array, int offset)
        {
            uint ret = 0;
            ret += array[offset + 0];
            ret += (uint)(array[offset + 1] * 256);
            ret += (uint)(array[offset + 2] * 65536);
            ret += (uint)(array[offset + 3] * 16777216);
            return ret;
        }
    }
}
