/*
 * Records boot-time events. Each WriteTimeStamp call builds a name from the application name, an
 * optional sub-module and the action. It stores the current GetRdts() value under that name in a
 * registry key chosen by the power-on/power-off phase, then writes a trace line through the
 * "BootSource" TraceSource. BootTraceListener turns each TraceData call into one
 * semicolon-separated line with every field quoted CSV-style. Application and the phase flags are
 * process-wide static state, and Application should be set before the first timestamp because it
 * becomes part of both the registry value name and the trace record.
 */
using System;
using System.Text;
using System.Diagnostics;
using Microsoft.Win32;
using NativePentium;

namespace BelneVel.HMI
{
    #region BootSource
    /// <summary>
    /// BootLog to write timestamps at boot time
    /// </summary>
    public static class BootLog
    {
        /// <summary>
        /// write log line
        /// </summary>
        public static void WriteLine(string instance, string message)
        {
            // The tick value is read here, at call time, and handed to the overload that does the
            // formatting.
            WriteLine(Pentium.GetRdts(), instance, message);
        }

        /// <summary>
        /// write log line
        /// </summary>
        internal static void WriteLine(UInt64 ticks, string instance, string message)
        {
            // With no application name the record has three data fields (time, ticks,
            // "instance::message"). Once Application is set, a fourth field carries it, e.g.
            // "10:15:02";"123456";"EventSender::ApplicationReady";"HMI".
            if (String.IsNullOrEmpty(application))
            {
                bootSource.TraceData(TraceEventType.Information, 0, DateTime.Now.ToLongTimeString(), ticks, instance + "::" + message);
            }
            else
            {
                bootSource.TraceData(TraceEventType.Information, 0, DateTime.Now.ToLongTimeString(), ticks, instance + "::" + message, Application);
            }
        }

        /// <summary>
        /// write a timestamp with the hmi name, the module and the action
        /// </summary>
        /// <param name="subModule">specify a sub module like ImageManager</param>
        /// <param name="action">specify the action like "UpdateStart"</param>
        public static void WriteTimeStamp(string subModule, string action)
        {
            WriteTimeStamp(subModule, action, String.Empty);
        }

        /// <summary>
        /// write a timestamp with the hmi name, the module, the action and a postfix
        /// </summary>
        /// <param name="subModule">specify a sub module like ImageManager</param>
        /// <param name="action">specify the action like "UpdateStart"</param>
        /// <param name="postFix">specify a postfix for the action</param>
        public static void WriteTimeStamp(string subModule, string action, string postFix)
        {
            string timeStampName;
            string fullAction = action;
            // Example: action "Update" with postFix "Start" gives "Update_Start". A null or empty
            // postFix leaves the action unchanged.
            if (!String.IsNullOrEmpty(postFix))
            {
                fullAction += "_" + postFix;
            }
            // Example with Application "HMI": no sub-module gives "HMI_Init", and sub-module
            // "ImageManager" gives "HMI_ImageManager:Update_Start".
            if (String.IsNullOrEmpty(subModule))
            {
                timeStampName = Application + "_" + fullAction;

            }
            else
            {
                timeStampName = Application + "_" + subModule + ":" + fullAction;
            }
            // The two setters always clear the other flag, so a timestamp lands in at most one
            // key. With both flags false it is only traced, not stored.
            if (IsPowerOn)
            {
                // CreateSubKey opens the key or creates it under HKLM. The value is a 64-bit QWORD
                // named timeStampName, so writing the same name again overwrites the earlier tick.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\LANDALIA Roboter GmbH\Performance\PowerOn"))
                    key.SetValue(timeStampName, Pentium.GetRdts(), RegistryValueKind.QWord);
            }
            else if (IsPowerOff)
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\LANDALIA Roboter GmbH\Performance\PowerOff"))
                    key.SetValue(timeStampName, Pentium.GetRdts(), RegistryValueKind.QWord);
            }

            // The sub-module is used as the instance, so an empty sub-module produces a message
            // such as "::Init".
            WriteLine(subModule, fullAction);
        }

        private static string application;
        /// <summary>
        /// Application
        /// </summary>
        /// <value>application name used for timestamps</value>
        public static string Application
        {
            get
            {
                return application;
            }
            set
            {
                application = value;
            }
        }

        /// <summary>
        /// traceSourceName is a const, so it is already available here even though it is declared
        /// below. Where the records go depends on the listeners configured for this source name.
        /// </summary>
        private static readonly TraceSource bootSource = new TraceSource(traceSourceName);
        private const string traceSourceName = "BootSource";

        /// <summary>
        /// Starts in the power-on phase, so timestamps written before any SetPowerOn/SetPowerOff
        /// call go to the PowerOn key.
        /// </summary>
        private static bool m_powerOn = true;
        private static bool IsPowerOn
        {
            get { return m_powerOn; }
        }

        private static bool m_powerOff = false;
        private static bool IsPowerOff
        {
            get { return m_powerOff; }
        }
        /// <summary>
        /// set PowerOn 
        /// </summary>
        public static void SetPowerOn(bool on)
        {
            // SetPowerOn(false) leaves both flags false, which stops registry timestamping until a
            // phase is set again; EventSender.ApplicationReady does this once the ready signal is
            // sent.
            m_powerOn = on;
            m_powerOff = false;
        }

        /// <summary>
        /// set PowerOff
        /// </summary>
        public static void SetPowerOff(bool on)
        {
            // SetPowerOff always clears the power-on flag, whatever value is passed.
            m_powerOff = on;
            m_powerOn = false;
        }

        /// <summary>
        /// flush
        /// </summary>
        public static void Flush()
        {
            bootSource.Flush();
        }
    }
    #endregion

    #region BootTraceListener

    /// <summary>
    /// Custom BootTraceListener.
    /// </summary>
    public class BootTraceListener : TextWriterTraceListener
    {
        #region constructors
        /// <summary>
        /// Creates / Initializes a new instance of the BootSourceListener class
        /// </summary>
        public BootTraceListener(System.IO.Stream stream)
            : base(stream)
        {
        }

        /// <summary>
        /// Creates / Initializes a new instance of the BootSourceListener class
        /// </summary>
        public BootTraceListener(System.IO.TextWriter writer)
            : base(writer)
        {
        }

        /// <summary>
        /// Creates / Initializes a new instance of the BootSourceListener class
        /// </summary>
        public BootTraceListener(string fileName)
            : base(fileName)
        {
        }

        /// <summary>
        /// Creates / Initializes a new instance of the BootSourceListener class
        /// </summary>
        public BootTraceListener(System.IO.Stream stream, string name)
            : base(stream, name)
        {
        }

        /// <summary>
        /// Creates / Initializes a new instance of the BootSourceListener class
        /// </summary>
        public BootTraceListener(System.IO.TextWriter writer, string name)
            : base(writer, name)
        {
        }

        /// <summary>
        /// Creates / Initializes a new instance of the BootSourceListener class
        /// </summary>
        public BootTraceListener(string fileName, string name)
            : base(fileName, name)
        {
        }
        #endregion

        #region public members
        /// <summary>
        /// traces data
        /// </summary>
        /// <param name="eventCache">cache for events</param>
        /// <param name="source">source</param>
        /// <param name="eventType">event type</param>
        /// <param name="id">event id</param>
        /// <param name="data">data to trace</param>
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
        {
            // A null Filter lets every record through; an existing filter is asked with only the
            // data array, the format and message arguments being null. A null data array writes
            // nothing, not even a line break.
            if ((Filter == null) || Filter.ShouldTrace(eventCache, source, eventType, id, null, null, null, data))
            {
                if (data != null)
                {
                    for (int nX = 0; nX < data.Length; nX++)
                    {
                        // Fields are joined by ";" with no trailing separator, and WriteLine("")
                        // ends the record, so each TraceData call produces exactly one line.
                        if (nX != 0)
                        {
                            Write(";");
                        }
                        WriteEscaped(data[nX].ToString());
                    }
                    WriteLine("");
                }
            }
        }
        #endregion

        #region private helpers
        /// <summary>
        /// Writes the escaped.
        /// </summary>
        /// <param name="message">The message.</param>
        private void WriteEscaped(string message)
        {
            // Wraps the text in quotes and doubles each embedded quote, e.g. say "hi" becomes "say
            // ""hi""". An empty string writes nothing, leaving an empty slot between separators.
            if (!String.IsNullOrEmpty(message))
            {
                int quoteIndex;
                StringBuilder builder = new StringBuilder("\"");
                int start = 0;
                // start marks the beginning of the text not yet copied. Each pass copies up to the
                // next quote, appends the doubled quote and resumes just after it.
                while ((quoteIndex = message.IndexOf('"', start)) != -1)
                {
                    builder.Append(message, start, quoteIndex - start);
                    builder.Append("\"\"");
                    start = quoteIndex + 1;
                }
                // Copies the tail after the last quote, or the whole message if it contained none.
                builder.Append(message, start, message.Length - start);
                builder.Append("\"");
                Write(builder.ToString());
            }
        }
        #endregion
    }
    #endregion
}
