/*
 * Drives the form's command handlers through Hmi.Invoke, which hands a module name, procedure
 * number and parameter string to the form's command dispatcher. The tests then check the effects
 * on menu entries, status keys, files, registry values, the message list and the plug-in displays.
 * Each test builds its own Hmi, but Hmi.Robot, CrossLogCommands and the registry are shared, so
 * every test first sets the state it relies on. Test parallelization is disabled for the assembly,
 * so these tests never run at the same time. Failed commands show up as message keys in
 * hmi.MessageKeys.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BelneVel.AxMoveStatKeyLib;
using BelneVel.KRCModel.CrossKrc;
using BelneVel.KRCModel.Messages;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.Loader;
using BelneVel.PlugIn;
using BelneVel.TechPackageServices;
using Microsoft.Win32;
using Xunit;

namespace BelneVel.HMI.Tests
{
	public class HmiCommandsTests
	{
		/// <summary>
		/// The default value under this key names the folder that the net archive and restore
		/// commands copy through.
		/// </summary>
		private const string NetKey = @"SOFTWARE\LANDALIA Roboter GmbH\Cross3\Manager\Archive\Path\Net";

		// The popups follow the operation mode and interpreter 1; tool activation its program state.
		[Fact]
		public void PopupsAndToolActivateFollowModeAndProgramState()
		{
			Hmi hmi = new Hmi();
			// Under T1, with interpreter 1 stopped, both the I/O menu and tool activation are
			// enabled.
			Hmi.Robot.ModeOperation = OperationModes.T1;
			Hmi.Robot.Interpreters[1].ProgramState = ProStates.Stopped;
			Assert.True(Hmi.Entry(hmi.Form.menuBar, "miIO").Enabled);
			Assert.True(Hmi.Entry(hmi.Form.menuBar, "miShowToolActivate").Enabled);

			// ExtT2 disables miIO and miWorkspace, and a later switch to Aut enables miReInit.
			Hmi.Robot.ModeOperation = OperationModes.ExtT2;
			Assert.False(Hmi.Entry(hmi.Form.menuBar, "miIO").Enabled);
			Assert.False(Hmi.Entry(hmi.Form.menuBar, "miWorkspace").Enabled);
			Hmi.Robot.ModeOperation = OperationModes.Aut;
			Assert.True(Hmi.Entry(hmi.Form.menuBar, "miReInit").Enabled);

			// A running program disables the IO driver and tool activation entries.
			Hmi.Robot.Interpreters[1].ProgramState = ProStates.Running;
			Assert.False(Hmi.Entry(hmi.Form.menuBar, "miIODriver").Enabled);
			Assert.False(Hmi.Entry(hmi.Form.menuBar, "miShowToolActivate").Enabled);
		}

		// The net entries follow the registry key, whose folder ArchiveNet and RestoreNet use.
		[Fact]
		public void ArchiveNetAndRestoreNetCopyThroughTheRegistryFolder()
		{
			// Passing false lets the delete pass when the key is absent, so the test starts with
			// no folder configured.
			Registry.LocalMachine.DeleteSubKeyTree(NetKey, false);
			Hmi hmi = new Hmi();
			Assert.False(Hmi.Entry(hmi.Form.menuBar, "miArchiveNet").Enabled);
			// With no folder configured, archiving reports CommandFailed as the only message.
			hmi.Invoke(HMI_MP.ArchiveNet, "x");
			Assert.Equal(new[] { "CommandFailed" }, hmi.MessageKeys);

			string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "net" + Guid.NewGuid())).FullName;
			string file = Path.Combine(Path.GetTempPath(), "net" + Guid.NewGuid() + ".ini");
			File.WriteAllText(file, "one");
			Registry.LocalMachine.CreateSubKey(NetKey).SetValue("", folder);
			try
			{
				// A new Hmi is built after the key is written, and its menu now enables
				// miRestoreNet.
				hmi = new Hmi();
				Assert.True(Hmi.Entry(hmi.Form.menuBar, "miRestoreNet").Enabled);
				hmi.Invoke(HMI_MP.ArchiveNet, file);
				// Overwriting the source after archiving shows that the archive took a copy, and
				// the restore then brings back "one".
				File.WriteAllText(file, "two");
				Assert.Equal("one", File.ReadAllText(Path.Combine(folder, Path.GetFileName(file))));
				hmi.Invoke(HMI_MP.RestoreNet, file);
				Assert.Equal("one", File.ReadAllText(file));
			}
			finally
			{
				Registry.LocalMachine.DeleteSubKeyTree(NetKey, false);
			}
		}

		// The override step keys of the right bar are toggled by the pendant actions.
		[Fact]
		public void OvStepToggelTogglesTheOverrideNamedByItsArgument()
		{
			Hmi hmi = new Hmi();
			OverrideStatKey jog = (OverrideStatKey)hmi.Form.rightStatusKeyBar.overrideJoggingStatKey;
			OverrideStatKey pro = (OverrideStatKey)hmi.Form.rightStatusKeyBar.overrideProgramStatKey;

			// TOGGLE_02 with lower-case "ovjog" sets fine range on the jogging key only.
			hmi.Invoke("HMI", (short)KCPKeyHandling.KCPActions.OV_STEP_TOGGLE_02, "ovjog");
			Assert.True(jog.FineRange);
			Assert.False(pro.FineRange);
			// Neither the comma list nor the unknown OVFOO changes the jogging key, which still
			// shows fine range at the end.
			hmi.Invoke("HMI", (short)KCPKeyHandling.KCPActions.OV_STEP_TOGGLE_01, "OVPRO,OVJOG");
			hmi.Invoke("HMI", (short)KCPKeyHandling.KCPActions.OV_STEP_TOGGLE_01, "OVFOO");
			Assert.False(pro.FineRange);
			hmi.Invoke("HMI", (short)KCPKeyHandling.KCPActions.OV_STEP_TOGGLE_02, "OVPRO");
			Assert.True(pro.FineRange);
			Assert.True(jog.FineRange);
		}

		[Fact]
		public void StartProcessAsksForTheCodePageThenStartsOnYes()
		{
			Hmi hmi = new Hmi();
			string file = Path.Combine(Path.GetTempPath(), "started" + Guid.NewGuid());

			// Two starts are sent before any answer, yet only one StartProcessWithOtherLanguage
			// question is listed.
			hmi.Invoke(HMI_MP.StartProcess, "/usr/bin/touch," + file);
			hmi.Invoke(HMI_MP.StartProcess, "/usr/bin/touch," + file + "2");
			DialogData question = (DialogData)hmi.Message("StartProcessWithOtherLanguage");
			Assert.Single(hmi.Messages.Items);
			// Answer 0 is "Yes"; it starts the first program only, and the second file never
			// appears.
			Assert.Equal(new[] { "Yes", "No" }, question.Answers);
			question.Answer = 0;

			// The process runs on its own, so the test polls for up to five seconds.
			Assert.True(SpinWait.SpinUntil(() => File.Exists(file), 5000));
			Assert.Empty(hmi.Messages.Items);
			Assert.False(File.Exists(file + "2"));
		}

		[Fact]
		public void StartProcessAnsweredNoStartsNothingAndAsksAgainNextTime()
		{
			Hmi hmi = new Hmi();
			string file = Path.Combine(Path.GetTempPath(), "started" + Guid.NewGuid());

			// Answering 1 ("No") starts nothing, and the next start asks again, so one question
			// remains in the list.
			hmi.Invoke(HMI_MP.StartProcess, "/usr/bin/touch," + file);
			((DialogData)hmi.Message("StartProcessWithOtherLanguage")).Answer = 1;
			hmi.Invoke(HMI_MP.StartProcess, "/usr/bin/touch," + file);

			// Half a second is given so that any start would have shown by now.
			Thread.Sleep(500);
			Assert.False(File.Exists(file));
			Assert.Equal(new[] { "StartProcessWithOtherLanguage" }, hmi.MessageKeys);
		}

		[Fact]
		public void StartProcessWithoutCultureTestStartsAtOnceAndAMissingProgramFails()
		{
			Hmi hmi = new Hmi();
			string file = Path.Combine(Path.GetTempPath(), "started" + Guid.NewGuid());

			// No question is asked here, and the missing program is reported as StartProcessFailed
			// with its path as the first parameter.
			hmi.Invoke(HMI_MP.StartProcessWOCultureTest, "/usr/bin/touch," + file);
			hmi.Invoke(HMI_MP.StartProcessWOCultureTest, "/no/such/program");

			Assert.True(SpinWait.SpinUntil(() => File.Exists(file), 5000));
			Assert.Equal("/no/such/program", hmi.Message("StartProcessFailed").Parameters[0]);
		}

		[Fact]
		public void ShowPlugInShowsItFullSizeOrSaysLoadPlugInFailed()
		{
			Hmi hmi = new Hmi();
			// The editor is set to NavSize first, so the check at the end shows that ShowPlugIn
			// forces Full.
			hmi.Loader.Load("Editor").PlugInDisplay.DisplayMode = DispMode.NavSize;

			// "editor,5,x" still shows the Editor, while KrcRobotLogic and NoSuchPlugIn each add a
			// LoadPlugInFailed message, in that order.
			hmi.Invoke(HMI_MP.ShowPlugIn, "editor,5,x");
			hmi.Invoke(HMI_MP.ShowPlugIn, "KrcRobotLogic");
			hmi.Invoke(HMI_MP.ShowPlugIn, "NoSuchPlugIn");

			Assert.Same(hmi.Loader["Editor"].PlugIn, hmi.Form.windowLayouter.CurrentDisplay);
			Assert.Equal(DispMode.Full, hmi.Loader["Editor"].PlugInDisplay.DisplayMode);
			Assert.Equal(new[] { "LoadPlugInFailed", "LoadPlugInFailed" }, hmi.MessageKeys);
			Assert.Equal("NoSuchPlugIn", ((MessageData)hmi.Messages.Items[1]).Parameters[0]);
		}

		[Fact]
		public void ShowNavigatorShowsTheCurrentUserInterfacePlugIn()
		{
			Hmi hmi = new Hmi();
			// The navigator is the current display right after construction.
			Assert.Same(hmi.Loader["Navigator"].PlugIn, hmi.Form.windowLayouter.CurrentDisplay);
			hmi.Invoke(HMI_MP.ShowPlugIn, "Editor");

			hmi.Invoke(HMI_MP.ShowNavigator);

			Assert.Same(hmi.Loader["Navigator"].PlugIn, hmi.Form.windowLayouter.CurrentDisplay);
			// skOpen in the soft key bar shows that the navigator's soft keys are back as well.
			Assert.Contains("skOpen", Hmi.Shown(hmi.Form.softKeyBar));
		}

		[Theory]
		[InlineData("", CrossLogCommands.ShowLogType.ShowNormal)]
		[InlineData("MAX", CrossLogCommands.ShowLogType.ShowNormal)]
		[InlineData("1", CrossLogCommands.ShowLogType.ShowAsMinimized)]
		[InlineData("normal", CrossLogCommands.ShowLogType.ShowAsNavigator)]
		[InlineData("FOO", CrossLogCommands.ShowLogType.ShowAsNavigator)]
		[InlineData("MIN,MIN", CrossLogCommands.ShowLogType.ShowNormal)]
		public void ShowCrossWindowShowsTheLogAsItsArgumentSays(string argument, CrossLogCommands.ShowLogType show)
		{
			Hmi hmi = new Hmi();

			// Going by the data, an empty argument, MAX and the list MIN,MIN show the log
			// normally, "1" shows it minimized, and other words such as normal and FOO show it as
			// navigator.
			hmi.Invoke(HMI_MP.ShowCrossWindow, argument);

			Assert.Equal(show, CrossLogCommands.Shown);
			Assert.True(CrossLogCommands.Window.Visible);
			// The log window is shared across cases, so it is closed to keep the next case from
			// finding it open.
			CrossLogCommands.Window.Close();
		}

		[Theory]
		[InlineData("", true)]
		[InlineData("Off", false)]
		[InlineData("no", true)]
		[InlineData("0,0", true)]
		public void CrossLogOnSwitchesLoggingAsItsArgumentSays(string argument, bool logging)
		{
			Hmi hmi = new Hmi();
			// Logging starts on, so only a turning-off argument changes it; of the data, only
			// "Off" does.
			CrossLogCommands.SetLogOption(true);

			hmi.Invoke(HMI_MP.CrossLogOn, argument);

			Assert.Equal(logging, CrossLogCommands.Logging);
		}

		[Fact]
		public void CrossLogIsSavedExpandedAndClearedWithTheirMessages()
		{
			Hmi hmi = new Hmi();
			CrossLogCommands.SetLogOption(true);
			// One command is logged so the saved file has a line to look for.
			hmi.Invoke("INLINEFORM", 200);
			string expected = Path.Combine(".", "roboter", "log", "crosslog.cl3");

			hmi.Invoke(HMI_MP.SaveCrossLog);
			// An unknown %NoSuchDir% gives UnknownMetaPath, and a path below the file
			// /proc/version cannot be written, which gives SaveCrossLogFailed.
			hmi.Invoke(HMI_MP.SaveCrossLog, "%NoSuchDir%\\x.cl3");
			hmi.Invoke(HMI_MP.SaveCrossLog, "/proc/version/x.cl3");
			hmi.Invoke(HMI_MP.ClearCrossLog);

			Assert.Contains("INLINEFORM 200", File.ReadAllText(expected));
			Assert.Equal(new[] { expected }, hmi.Message("CrossLogSavedOk").Parameters);
			// The messages stay in the order of the calls, and clearing empties Lines.
			Assert.Equal(new[] { "CrossLogSavedOk", "UnknownMetaPath", "SaveCrossLogFailed", "CrossLogClearedOk" }, hmi.MessageKeys);
			Assert.Empty(CrossLogCommands.Lines);
		}

		[Fact]
		public void BofReinitReloadsBarsRunsRobotLogicAndReconfiguresExternalAxes()
		{
			Hmi hmi = new Hmi();
			CrossLogCommands.SetLogOption(true);
			CrossLogCommands.ClearCrossLog();
			AxEAxisStatKey axes = (AxEAxisStatKey)hmi.Form.rightStatusKeyBar.externalAxisStatkey;
			// With state 1 and two external axes, reinit is expected to map the first two move
			// keys to 7 and 8 and the remaining four to 0.
			axes.State = 1;
			axes.ExternalAxisCount = 2;
			// The menu text is changed so that the reload shows in its return to "File".
			Hmi.Entry(hmi.Form.menuBar, "miFile").Text = "changed";
			int busy = 0;
			// busy keeps the largest message count seen while the command runs. The expected 1
			// means one message is shown during the reinit and removed by its end.
			hmi.Messages.Changed += (s, e) => busy = Math.Max(busy, hmi.Messages.Items.Count);

			hmi.Invoke("HMI", (short)KCPKeyHandling.KCPActions.BOF_REINIT);

			Assert.Equal("File", Hmi.Entry(hmi.Form.menuBar, "miFile").Text);
			// The first log line ends with the robot logic invocation "KrcRobotLogic 100 ".
			Assert.EndsWith("KrcRobotLogic 100 ", (string)CrossLogCommands.Lines[0]);
			Assert.Equal(new short[] { 7, 8, 0, 0, 0, 0 }, axes.MoveKeyMappings);
			Assert.Equal(1, busy);
			Assert.Empty(hmi.Messages.Items);
		}

		[Fact]
		public void OnBofExitWritesThePowerOffTimestamp()
		{
			Hmi hmi = new Hmi();
			// The application name becomes the prefix of the value name,
			// HMITEST_HmiCommands:OnBofExit.
			BootLog.Application = "HMITEST";

			hmi.Invoke("RAHMEN", (short)KCPKeyHandling.KCPActions.BOF_EXIT);
			// The stamp is looked for under PowerOff after the power-on phase is switched off.
			BootLog.SetPowerOn(false);

			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\LANDALIA Roboter GmbH\Performance\PowerOff"))
				Assert.NotNull(key.GetValue("HMITEST_HmiCommands:OnBofExit"));
		}

		[Fact]
		public void ChangeOnlineOptSwitchesTheRightBarToOnlineOptimizationKeys()
		{
			Hmi hmi = new Hmi();
			// With the param keys visible, switching to online optimization disables the key in
			// panel 0 and puts ParamStatKey0 in panel 1.
			hmi.Form.leftStatusKeyBar.ParamKeysVisible = true;
			Assert.True(hmi.RightKey(0).Enabled);

			hmi.Invoke(HMI_MP.ChangeOnlineOpt);

			Assert.True(((ITechPackageManager)hmi.Form.model.GetService(typeof(ITechPackageManager))).OnlineOptimization);
			Assert.False(hmi.RightKey(0).Enabled);
			Assert.Equal("ParamStatKey0", hmi.RightKey(1).Name);
		}

		[Fact]
		public void ActDisplayCommandsActOnTheCurrentDisplay()
		{
			Hmi hmi = new Hmi();
			string file = Path.GetTempFileName();
			EditorPlugIn editor = (EditorPlugIn)hmi.Loader.Load("Editor").PlugIn;
			// Opened in edit mode so that applying or accepting writes the buffer back to the
			// file.
			editor.OpenBuffer(file, PlugIn.FileHandler.EditModes.Edit);
			editor.Buffer.Text = "applied";

			// Apply saves without closing, RequestHelp adds a label containing "help", and
			// CloseAndAccept saves and hides the editor.
			hmi.Invoke(HMI_MP.ApplyActDisplay);
			Assert.Equal("applied", File.ReadAllText(file));
			hmi.Invoke(HMI_MP.RequestHelp);
			Assert.Contains("help", editor.Controls.OfType<Label>().Single().Text);
			editor.Buffer.Text = "accepted";
			hmi.Invoke(HMI_MP.CloseAndAcceptActDisplay);
			Assert.Equal("accepted", File.ReadAllText(file));
			Assert.False(editor.Visible);

			editor.OpenBuffer(file, PlugIn.FileHandler.EditModes.Edit);
			editor.Buffer.Text = "cancelled";
			// Cancelling leaves the file at the last accepted text and clears FileName.
			hmi.Invoke(HMI_MP.CloseAndCancelActDisplay);
			Assert.Equal("accepted", File.ReadAllText(file));
			Assert.Equal("", editor.FileName);
		}
	}
}
