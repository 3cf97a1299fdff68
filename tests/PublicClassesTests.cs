/*
 * Checks the boot log, its trace listeners and the Program launcher. While the power-on phase
 * lasts, BootLog stores timestamps as registry values named after the application and writes each
 * stamp as a line of BootLog.csv in the base directory. PowerOnNames and LastBootLine read those
 * two places back. The listeners write to a StringWriter, and Program starts /bin/sh.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace BelneVel.HMI.Tests
{
	public class PublicClassesTests
	{
		private const string PowerOn = @"Software\LANDALIA Roboter GmbH\Performance\PowerOn";

		private static string[] PowerOnNames(string application)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PowerOn))
				return key.GetValueNames().Where(n => n.StartsWith(application)).OrderBy(n => n).ToArray();
		}

		private static string LastBootLine()
		{
			// Flushed first, and the file is opened with ReadWrite sharing so it can be read while
			// another writer still holds it.
			BootLog.Flush();
			using (StreamReader reader = new StreamReader(new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BootLog.csv"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
				return reader.ReadToEnd().TrimEnd().Split('\n').Last();
		}

		// BootLog stores timestamps while powering on and traces each one; EventSender ends the power-on phase.
		[Fact]
		public void BootLogStoresTimestampsUntilEventSenderIsReady()
		{
			// A unique application name keeps this run's registry values apart from earlier runs.
			BootLog.Application = "T" + Guid.NewGuid().ToString("N");
			BootLog.SetPowerOn(true);

			// An empty class gives the value name suffix _Init, and three parts join as
			// ImageManager::Update_Start in the trace line.
			BootLog.WriteTimeStamp("", "Init");
			BootLog.WriteTimeStamp("ImageManager", "Update", "Start");
			Assert.EndsWith("\"ImageManager::Update_Start\";\"" + BootLog.Application + "\"", LastBootLine());
			EventSender.ApplicationProgress(40, "Loading");
			Assert.EndsWith("\"EventSender::ApplicationProgress 40% Loading\";\"" + BootLog.Application + "\"", LastBootLine());
			// After ApplicationReady, "Later" is no longer stored, so exactly three names remain.
			EventSender.ApplicationReady();
			BootLog.WriteTimeStamp("", "Later");

			Assert.Equal(new[] { "_EventSender:ApplicationReady", "_ImageManager:Update_Start", "_Init" }.Select(n => BootLog.Application + n), PowerOnNames(BootLog.Application));
		}

		[Fact]
		public void BootTraceListenerQuotesEachFieldOnOneLine()
		{
			StringWriter writer = new StringWriter();
			BootTraceListener listener = new BootTraceListener(writer);

			// Each field is quoted with inner quotes doubled, an empty string becomes an empty
			// unquoted field, and 12 becomes "12". The null call and the filtered call add no
			// line.
			listener.TraceData(null, "BootSource", TraceEventType.Information, 0, "say \"hi\"", "", 12, "\"");
			listener.TraceData(null, "BootSource", TraceEventType.Information, 0, null);
			listener.Filter = new EventTypeFilter(SourceLevels.Error);
			listener.TraceData(null, "BootSource", TraceEventType.Information, 0, "filtered");

			Assert.Equal("\"say \"\"hi\"\"\";;\"12\";\"\"\"\"" + writer.NewLine, writer.ToString());
		}

		[Fact]
		public void TimedListenerStampsOnlyNonEmptyLines()
		{
			StringWriter writer = new StringWriter();
			TextWriterTraceListenerWithTime listener = new TextWriterTraceListenerWithTime(writer);

			// "a" and the empty WriteLine give a first line with no stamp, and "text" gets a
			// timestamp and a space before it.
			listener.Write("a");
			listener.WriteLine("");
			listener.WriteLine("text");

			string[] lines = writer.ToString().Split(new[] { writer.NewLine }, StringSplitOptions.None);
			Assert.Equal("a", lines[0]);
			DateTime stamp = DateTime.Parse(lines[1].Substring(0, lines[1].Length - " text".Length), System.Globalization.CultureInfo.InvariantCulture);
			Assert.True((DateTime.Now - stamp).TotalMinutes < 1);
			Assert.EndsWith(" text", lines[1]);
		}

		[Fact]
		public void ProgramStartsOnceAndIsOnlyActivatedWhileRunning()
		{
			string file = Path.GetTempFileName();
			Program program = new Program("/bin/sh");
			program.Arguments = "-c \"echo x >> " + file + "; sleep 2\"";
			// CommandLine is the quoted file name followed by the arguments.
			Assert.Equal("\"/bin/sh\" -c \"echo x >> " + file + "; sleep 2\"", program.CommandLine);

			program.Activate();
			Assert.True(SpinWait.SpinUntil(() => File.ReadAllText(file).Length > 0, 5000));
			// A second Program on the same executable is activated while the first is still
			// sleeping, and the file still holds a single x.
			new Program("/bin/sh").Activate();
			Thread.Sleep(500);

			Assert.Equal("x\n", File.ReadAllText(file));
			// Setting Arguments to null throws.
			Assert.Throws<ArgumentNullException>(() => program.Arguments = null);
		}
	}
}
