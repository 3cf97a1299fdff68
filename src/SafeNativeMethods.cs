using System;
using System.Runtime.InteropServices;
using System.Security;
namespace BelneVel.HMI
{
	/// <summary>
	/// Summary description for SafeNativeMethods.
	/// </summary>
    [SuppressUnmanagedCodeSecurityAttribute()]
	internal class SafeNativeMethods {
        
        // Registers the windows message
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern uint RegisterWindowMessage(string lpString);
    
        // Broadcasts the specified message to the desired recipients
        [DllImport("user32.dll")]
        internal static extern int BroadcastSystemMessage(uint dwFlags,ref uint lpdwRecipients,uint uiMessage,IntPtr wParam,IntPtr lParam); 
        // Sends a windows message
        [DllImport("user32", CharSet = CharSet.Auto)]
        internal static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam,ref COPYDATASTRUCT lParam);
        internal enum WindowsMessage {
            WM_DEVICECHANGE = 0x219,
            WM_COPYDATA		= 0x4A,
        };

        // Device event code
        internal enum DeviceCode : int {
            DBT_DEVICEARRIVAL			= 0x8000, // system detected a new device        
            DBT_DEVICEREMOVECOMPLETED	= 0x8004, // device is gone      
        };
 
        // Send to others
        [FlagsAttribute]
            internal	enum SendOptions : uint {   
            BSF_IGNORECURRENTTASK = 2,
            BSF_FORCEIFHUNG = 0x00000020,
            BSF_POSTMESSAGE = 0x00000010,
        };

        // Message Recipient
        internal enum Receiver : uint {
            BSM_APPLICATIONS = 8,
        };
        // Message struct
        [StructLayout(LayoutKind.Sequential)]
        internal struct COPYDATASTRUCT {
            public IntPtr		dwData;                  // function identifier
            public int			cbData;                 // size of data
            public IntPtr		lpData;                  // data structure
        };
    }
}
