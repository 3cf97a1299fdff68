/*
 * Entry point of the operator interface. It logs a boot timestamp, holds a global named mutex to
 * allow one instance, sets up a file trace log and remoting from the config file, then runs the
 * main form. UI-thread exceptions, unhandled exceptions and failures around the message loop write
 * a minidump, set endWithException and end the application. The finally block releases the mutex,
 * logs the end, copies the trace log aside after an exceptional end, and kills its own process.
 * DebugHelper writes the dump, and NativeWindowsApi reads the foreground window's class name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.Remoting;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using System.Configuration;

using System.Runtime.InteropServices;

namespace BelneVel.HMI
{
    #region Main
    /// <summary>
    /// realize startup of HMI
    /// </summary>
    internal sealed class HMIAppl
    {

        #region Application_Entry_Point

        [STAThread]
        static void Main()
        {
            // The name is set before the first timestamp because it prefixes every registry value
            // name and trace record, here "HMI_Init".
            BootLog.Application = "HMI";
            BootLog.SetPowerOn(true);
            BootLog.WriteTimeStamp(String.Empty, "Init");
            // The mutex is requested even when it already exists, but only the creating process
            // gets mtxCreated true. Any other process shows a message and returns.
            if (IsSingleInstance())
            {
                AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.NoPrincipal);
                Thread.CurrentThread.Name = "UIThread";
                try
                {
                    // A ConfigurationException raised while setting up tracing is shown with its
                    // file and line, and Main returns before remoting or the form are set up.
                    TraceInit();
                }
                catch (ConfigurationException cex)
                {
                    MessageBox.Show(String.Format("Configuration Error: {0}\nFile: {1}\nLine: {2}", cex.BareMessage, cex.Filename, cex.Line), "dorrato.exe");
                    return;
                }
                try
                {
                    try
                    {
                        // A remoting configuration error is only traced; start-up continues with
                        // the form.
                        RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
                    }
                    catch (RemotingException rex)
                    {
                        if (TraceSwitches.General.TraceError) Trace.Fail("MainWnd Application.Run() RemotingConfiguration!", rex.ToString());
                    }
                    
                    // ThreadException covers exceptions inside the Windows Forms message loop; its
                    // handler calls Application.Exit, so Run returns and the finally block runs.
                    Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(GlobalExceptionHandler);
                    AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionHandler);
                    
                    mainForm = new DorraToForm();
                    Application.Run(mainForm);
                }
                catch (System.Exception rex)
                {
                    // A dump is written only if exception pointers are available at this point.
                    DebugHelper.DumpMemory();
                    endWithException = true;
                    Trace.Fail("MainWnd Application.Run()  failed!", rex.ToString());
                }
                finally
                {
                    // ReleaseMutex must run on the thread that acquired the mutex, which is this
                    // same UI thread in IsSingleInstance.
                    mtx.ReleaseMutex();
                    BootLog.WriteTimeStamp(String.Empty, "End");
                    Trace.Unindent();
                    Trace.WriteLine("Application End", "HMI");
                    Trace.Flush();
                    try
                    {
                        string logFileName = GetTraceLogPath();
                        // Copies the trace log of TraceInit when its file exists, after closing the
                        // listeners that hold it open; "x.exe.log" becomes
                        // "x.exe.exception_at_<yyMMdd_HHmmss>.log".
                        if (endWithException && File.Exists(logFileName) )
                        {
                            Trace.Close();
                            string copyFile = Path.ChangeExtension(logFileName, String.Format("exception_at_{0}.log", 
                                DateTime.Now.ToString("yyMMdd_HHmmss")));
                            File.Copy(logFileName, copyFile);
                        }
                        // The process terminates itself here rather than returning from Main.
                        Process.GetCurrentProcess().Kill();
                        BootLog.WriteLine("HMIAppl", "Application Killed");
                    }
                    catch (System.Exception rex)
                    {
                        Trace.Fail("Cleanup failed!", rex.ToString());
                    }
                }
            }
            else
            {
                string header = String.Format("Only one instance of {0} may run at time!", Application.ProductName);
                MessageBox.Show(header, Application.ProductName);
            }
        }

        static private void GlobalExceptionHandler(object sender, ThreadExceptionEventArgs ea)
        {
            // Writes a dump, logs the exception between marker lines and sets endWithException. It
            // then exits the message loop so Main's finally block handles the log copy.
            DebugHelper.DumpMemory();
            Trace.WriteLine("----  !!!GlobalExceptionHandler  -------------------");
            if (ea.Exception != null)
            {
                Trace.Fail(ea.Exception.ToString());
            }
            Trace.WriteLine("----------------------------------------------------");
            endWithException = true;
            Application.Exit();
        }
        
        static private void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs ea)
        {
            // Follows the same sequence as GlobalExceptionHandler for exceptions not caught on any
            // thread.
            DebugHelper.DumpMemory();
            Trace.WriteLine("----  !!!UnhandledExceptionHandler  -------------------");
            if (ea.ExceptionObject != null)
            {
                Trace.Fail(ea.ExceptionObject.ToString());
            }
            Trace.WriteLine("----------------------------------------------------");
            endWithException = true;
            Application.Exit();
        }
        #endregion

        #region trace

        private static void TraceInit()
        {
            string filename;
            filename = GetTraceLogPath();

            // Keeps exactly one previous run: an existing log becomes ".last", replacing any older
            // ".last" file.
            if (File.Exists(filename))
            {
                if (File.Exists(filename + ".last"))
                {
                    File.Delete(filename + ".last");
                }
                File.Move(filename, filename + ".last");
            }
            // Only the first call adds the time-stamped listener. AutoFlush writes every line at
            // once, so the log is complete even when the process is killed.
            if (Trace.Listeners["DateTimeListener"] == null)
            {
                TextWriterTraceListenerWithTime trace = new TextWriterTraceListenerWithTime(filename, "DateTimeListener");
                Trace.AutoFlush = true;
                Trace.Listeners.Add(trace);
                Trace.Listeners.Remove("Default");
            }
            //Disable HMI system popups
            DefaultTraceListener defTrcLstnr = (Trace.Listeners["Default"] as DefaultTraceListener);
            if (defTrcLstnr != null) defTrcLstnr.AssertUiEnabled = false;
           
            Trace.WriteLine("Application Start");
            
        }
        #endregion

        #region IsSingleInstance
        private static bool IsSingleInstance()
        {
            bool mtxCreated;
            // The "Global\" prefix makes the mutex visible across all sessions on the machine.
            // Passing initiallyOwned true means the creator holds it from the start.
            mtx = new Mutex(true, "Global\\gDORRATOAppMutex", out mtxCreated);
            
            return mtxCreated;
        }
        #endregion

        private static string GetTraceLogPath()
        {
            // The log is named after the executable, e.g. "x.exe" gives "x.exe.log" in the log
            // directory.
            return Path.Combine(GetLogDirectory(), Path.GetFileName(Application.ExecutablePath) + ".log");
        }

        internal static string GetDumpLogPath()
        {
            return Path.Combine(GetLogDirectory(), "dorrato.exe.dmp");
        }

        private static string GetLogDirectory()
        { 
            string directory = @"C:\KRC\Roboter\Log";
            // Falls back to the root of drive C when the directory is missing; both the trace log
            // and the dump use this directory.
            if (!Directory.Exists(directory))
            {
                directory = @"C:\";
            }
            return directory;
        }

        #region data

        static Mutex mtx = null;
        static bool endWithException = false;
        static internal DorraToForm mainForm = null;

        #endregion
    }
    #endregion

    #region DebugHelper
    static class DebugHelper
    {
        /// <summary>
        /// Laid out sequentially with 4-byte packing so it can be passed by reference to the native
        /// MiniDumpWriteDump.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct MinidumpExceptionInfo
        {
            public Int32 ThreadId;
            public System.IntPtr ExceptionPointers;
            public Boolean ClientPointers;
        }

        [DllImport("DbgHelp.dll", EntryPoint = "MiniDumpWriteDump")]
        private static extern bool MiniDumpWriteDump(
            System.IntPtr hProcess,
            int processId,
            System.IntPtr fileHandle,
            int dumpType,
            ref MinidumpExceptionInfo excepInfo,
            System.IntPtr userInfo,
            System.IntPtr extInfo);

        public static void DumpMemory()
        {
            Process proccess = Process.GetCurrentProcess();
            MinidumpExceptionInfo info = new MinidumpExceptionInfo();
            info.ThreadId = AppDomain.GetCurrentThreadId();
            info.ExceptionPointers = Marshal.GetExceptionPointers();
            // With no exception pointers available nothing is written, so a call outside exception
            // handling does nothing.
            if (info.ExceptionPointers == System.IntPtr.Zero) return;
            info.ClientPointers = true; // dump pointer may not be local

            // FileMode.Create overwrites the previous dump, so only the latest one is kept.
            using ( FileStream fileStream = new FileStream( HMIAppl.GetDumpLogPath(), FileMode.Create, FileAccess.ReadWrite ) )
            {
                MiniDumpWriteDump(proccess.Handle, proccess.Id, fileStream.SafeFileHandle.DangerousGetHandle(), 2, ref info, System.IntPtr.Zero, System.IntPtr.Zero);
            }
        }
    };
    #endregion

    #region NativeWindowsApi
    static class NativeWindowsApi
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        private static extern uint RealGetWindowClass(IntPtr hwnd, System.Text.StringBuilder className, uint classNameLength);

        public static bool IsASharedPendantClientActive
        {
            get
            {
                // Compares the foreground window's class name with a fixed class string. No
                // foreground window or any failure gives an empty name, and therefore false.
                return GetForegroundWindowClassName().CompareTo("LANDALIA_SP_Client_Window") == 0;
            }
        }

        public static string GetForegroundWindowClassName()
        {
            try
            {
                IntPtr hwnd = GetForegroundWindow();
                if (hwnd == IntPtr.Zero) return string.Empty;
                // The buffer capacity and the length passed to RealGetWindowClass are both 256
                // characters.
                System.Text.StringBuilder classBuilder = new System.Text.StringBuilder(256);
                RealGetWindowClass(hwnd, classBuilder, 256);
                return classBuilder.ToString();
            }
            catch (System.Exception)
            {
                return string.Empty;
            }
        }
    };
    #endregion
}
