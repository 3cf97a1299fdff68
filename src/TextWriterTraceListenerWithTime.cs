/*
 * Writes trace lines that start with the current local time, formatted with the invariant culture
 * and followed by a space, and then the message as the base listener writes it. The constructors
 * only forward to the matching base constructors, so the output target (stream, file path or
 * writer) and the listener name behave as in the base class. Only WriteLine is changed. Write
 * calls pass through unchanged, so a line built from several Write calls gets no timestamp.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace BelneVel.HMI
{
    /// <summary>
    /// Extension of TextWriterTraceListener in order to log timestamps.
    /// </summary>
    public class TextWriterTraceListenerWithTime : TextWriterTraceListener
    {
        /// <summary>
        /// default constructor
        /// </summary>
        public TextWriterTraceListenerWithTime() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the TextWriterTraceListener class
        /// with the specifie Stream
        /// </summary>
        public TextWriterTraceListenerWithTime(Stream stream) : base(stream)
        {
        }

        /// <summary>
        /// Initializes a new instance of the TextWriterTraceListener class
        /// with the specifie path
        /// </summary>
        public TextWriterTraceListenerWithTime(string path) : base(path)
        {
        }

        /// <summary>
        /// Initializes a new instance of the TextWriterTraceListener class
        /// with the specifie TextWriter
        /// </summary>
        public TextWriterTraceListenerWithTime(TextWriter writer) : base(writer)
        {
        }

        /// <summary>
        /// Initializes a new instance of the TextWriterTraceListener class
        /// with the specifie Stream and name
        /// </summary>
        public TextWriterTraceListenerWithTime(Stream stream, string name) : base(stream, name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the TextWriterTraceListener class
        /// with the specifie path and name
        /// </summary>
        public TextWriterTraceListenerWithTime(string path, string name) : base(path, name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the TextWriterTraceListener class
        /// with the specifie TextWriter and name
        /// </summary>
        public TextWriterTraceListenerWithTime(TextWriter writer, string name) : base(writer, name)
        {
        }

        /// <summary>
        /// Writes a message with a timestamp.
        /// </summary>
        /// <param name="message">The text to write</param>
        public override void WriteLine(string message)
        {
            // A null or empty message gets no timestamp, so a blank separator line stays blank;
            // the base WriteLine still runs and writes the line break.
            if ((message != null) && (message.Length > 0))
            {
                // The invariant culture gives the same date and time format whatever the regional
                // settings of the machine are. DateTime.Now is local time, not UTC.
                this.Write(DateTime.Now.ToString(CultureInfo.InvariantCulture));
                this.Write(" ");
            }

            // This calls the base WriteLine, not this.WriteLine, so the override does not call
            // itself again.
            base.WriteLine(message);
        }
    }
}
