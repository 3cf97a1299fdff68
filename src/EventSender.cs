/*
 * Reports start-up progress to the starter process. Status strings go as WM_COPYDATA to the main
 * window of the first process found by name, and readiness is also broadcast as a registered
 * window message to all applications. If that process is not running, the copy-data messages are
 * silently skipped.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace BelneVel.HMI
{
    public static class EventSender
    {
        private const string HmiReadyMessage = "WM_KRC_HMI_READY";
        private const string cmdStopKRC = "#StopKRC";

        public static void ApplicationInit()
        {
            SendCopyData("Init");
        }
        
        public static void ApplicationReady()
        {
            // The ready message is sent as a broadcast message and by WM_COPYDATA.
            BootLog.WriteTimeStamp("EventSender", "ApplicationReady");
            // The broadcast goes first, then the copy data, then SetPowerOn(false), so later
            // timestamps are traced but no longer stored in the registry.
            FireReadyBroadcast();
            SendCopyData("Ready");
            BootLog.SetPowerOn(false);
        }
        
        public static void ApplicationProgress(int progress, string parameter)
        {
            BootLog.WriteLine("EventSender", String.Format("ApplicationProgress {0}% {1}", progress, parameter));
            // Example: progress 40 with parameter "Loading" sends "Loading 40%".
            SendCopyData(String.Format("{0} {1}%", parameter, progress));
        }

        public static void SendStopKRC()
        {
            SendCopyData( cmdStopKRC );
        }

        private static void FireReadyBroadcast()
        {
            // RegisterWindowMessage returns the same id for the same string in every process,
            // which lets receivers recognise the broadcast.
            uint msgId = SafeNativeMethods.RegisterWindowMessage(HmiReadyMessage);
            uint iMsgType = (uint)(SafeNativeMethods.SendOptions.BSF_FORCEIFHUNG | SafeNativeMethods.SendOptions.BSF_POSTMESSAGE | SafeNativeMethods.SendOptions.BSF_IGNORECURRENTTASK);
            uint iRecipients = (uint)SafeNativeMethods.Receiver.BSM_APPLICATIONS;
            SafeNativeMethods.BroadcastSystemMessage(iMsgType, ref iRecipients, msgId, IntPtr.Zero, IntPtr.Zero);
        }

        private static void SendCopyData(string txt)
        {
            // Use WM_COPYDATA to send the message to StartKRC.

            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName("StartKRC");
            if (processes.Length > 0)
            {
                IntPtr startKrcHwnd = processes[0].MainWindowHandle;

                SafeNativeMethods.COPYDATASTRUCT cds;
                cds = new SafeNativeMethods.COPYDATASTRUCT();
                cds.dwData = (IntPtr)49671;
                // The text is copied as ANSI into COM task memory, and cbData counts the
                // terminating zero, e.g. "Ready" gives 6 bytes.
                cds.lpData = Marshal.StringToCoTaskMemAnsi(txt);
                cds.cbData = System.Text.Encoding.ASCII.GetByteCount(txt) + 1;

                SafeNativeMethods.SendMessage(
                  startKrcHwnd,
                  (int)SafeNativeMethods.WindowsMessage.WM_COPYDATA,
                  0,
                  ref cds);

                // SendMessage does not return until the receiver has handled WM_COPYDATA, which is
                // why the buffer can be freed right afterwards.
                Marshal.FreeCoTaskMem(cds.lpData);
            }
        }
    }
}
