/*
 * Checks the program's start and what a double click on the status bar does. The start test runs
 * dorrato.exe under mono in a temp working directory and reads its standard error until a
 * BroadcastSystemMessage line shows it is ready. The double click tests raise the status bar's
 * protected OnDoubleClick by reflection and answer the resulting question through the message
 * list, with WithSection supplying the mouse feature settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BelneVel.KRCModel.Messages;
using Xunit;

namespace BelneVel.HMI.Tests
{
	public class StartTests
	{
		// dorrato.exe starts, keeps the previous trace log, writes the boot timestamps and reports Ready.
		[Fact]
		public void ProgramStartsWithTraceLogBootTimestampsAndReady()
		{
			string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "start" + Guid.NewGuid())).FullName;
			// This Windows-style path is not rooted on a Unix system, so Path.Combine makes it a
			// single folder name under dir.
			string log = Directory.CreateDirectory(Path.Combine(dir, @"C:\KRC\Roboter\Log")).FullName;
			File.WriteAllText(Path.Combine(log, "dorrato.exe.log"), "previous");
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dorrato.exe") + "\"");
			start.WorkingDirectory = dir;
			start.UseShellExecute = false;
			start.RedirectStandardError = true;
			bool ready = false;

			using (Process hmi = Process.Start(start))
			using (new System.Threading.Timer(o => hmi.Kill(), null, 60000, System.Threading.Timeout.Infinite))
			{
				// The timer kills the process after a minute, so the loop also ends if the ready
				// line never comes, and EndOfStream ends it if the process exits.
				while (!ready && !hmi.StandardError.EndOfStream)
					ready = hmi.StandardError.ReadLine().Contains("BroadcastSystemMessage");
				hmi.Kill();
			}

			Assert.True(ready);
			// The earlier log is kept as dorrato.exe.log.last.
			Assert.Equal("previous", File.ReadAllText(Path.Combine(log, "dorrato.exe.log.last")));
			Assert.Contains("Application Start", File.ReadAllText(Path.Combine(log, "dorrato.exe.log")));
			string boot = File.ReadAllText(Path.Combine(dir, "BootLog.csv"));
			Assert.Contains("\"::Init\";\"HMI\"", boot);
			Assert.Contains("\"EventSender::ApplicationReady\";\"HMI\"", boot);
		}

		private static void DoubleClick(Hmi hmi)
		{
			// OnDoubleClick is protected, so it is called through reflection on the status bar.
			typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(hmi.Form.statusBar, new object[] { EventArgs.Empty });
		}

		// A double click exits after a Yes to the exit question.
		[Fact]
		public void DoubleClickExitsAfterYes()
		{
			Hmi hmi = new Hmi();

			// Answer 1 leaves the form open, and answer 0 to the second question disposes it.
			DoubleClick(hmi);
			((DialogData)hmi.Message("DoYouWantExit")).Answer = 1;
			Assert.False(hmi.Form.IsDisposed);
			DoubleClick(hmi);
			((DialogData)hmi.Message("DoYouWantExit")).Answer = 0;

			Assert.True(hmi.Form.IsDisposed);
		}

		[Fact]
		public void DoubleClickExitsAtOnceWithoutTheExitDialog()
		{
			// With ExitWithDoubleClick the form is disposed at once, with no question asked.
			Assert.Equal(true, Hmi.WithSection("mousefeature", "<mousefeature><add key=\"ExitWithDoubleClick\" value=\"true\" /></mousefeature>", () =>
			{
				Hmi hmi = new Hmi();
				DoubleClick(hmi);
				AppDomain.CurrentDomain.SetData("result", hmi.Form.IsDisposed);
			}));
		}

		[Fact]
		public void DoubleClickMinimizesAfterYesToTheMinimizeQuestion()
		{
			// Answer 0 to DoYouWantMinimize minimizes the form without disposing it, even with
			// EnableExitDialog on.
			Assert.Equal("Minimized False", Hmi.WithSection("mousefeature", "<mousefeature><add key=\"MinimizeWithDoubleClick\" value=\"True\" /><add key=\"EnableExitDialog\" value=\"true\" /></mousefeature>", () =>
			{
				Hmi hmi = new Hmi(false);
				DoubleClick(hmi);
				((DialogData)hmi.Message("DoYouWantMinimize")).Answer = 0;
				AppDomain.CurrentDomain.SetData("result", hmi.Form.WindowState + " " + hmi.Form.IsDisposed);
			}));
		}
	}
}
