/*
 * Drives the HMI's command dispatch from end to end through a fresh Hmi in each test. Commands are
 * invoked by map name and procedure number, watched through the CommandCalling and CommandCalled
 * events, and judged by their effect on the cross log, the window layouter, the messages and the
 * menu and soft key bars. CrossLogCommands is used through its class, so its logging state
 * outlives a test, and tests that depend on it set it first. The last test uses CommandsState on
 * its own to check how stored enabling states reach a new subscriber.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BelneVel.AxControls;
using BelneVel.KRCModel.Commands;
using BelneVel.KRCModel.CrossKrc;
using BelneVel.PlugIn;
using Xunit;

namespace BelneVel.HMI.Tests
{
	public class CommandDispatchTests
	{
		// A menu entry runs its module procedure through the command map "HMI".
		[Fact]
		public void MenuEntryRunsItsHmiCommand()
		{
			Hmi hmi = new Hmi();
			// Logging is switched on first, so the menu entry's effect shows as a change to off.
			CrossLogCommands.SetLogOption(true);

			hmi.Form.menuBar.Press(Hmi.Entry(hmi.Form.menuBar, "miCrossLogOff"), hmi.Form.menuBar);

			Assert.False(CrossLogCommands.Logging);
		}

		[Fact]
		public void BothMapNamesReachTheSameCommandsAndTheBarsAreLockedMeanwhile()
		{
			Hmi hmi = new Hmi();
			bool lockedWhileCalled = false;
			// This is recorded inside CommandCalling, so it captures the bars' state while the
			// command runs; the last assertion checks that both bars are enabled again afterwards.
			hmi.Commands.CommandCalling += (s, e) => lockedWhileCalled = !hmi.Form.menuBar.Enabled && !hmi.Form.softKeyBar.Enabled;

			// The call through "rahmen" with "0" leaves logging off, while the call through HMI
			// without a parameter turns it on.
			hmi.Invoke("rahmen", (short)HMI_MP.CrossLogOn, "0");
			Assert.False(CrossLogCommands.Logging);
			hmi.Invoke(HMI_MP.CrossLogOn);

			Assert.True(CrossLogCommands.Logging);
			Assert.True(lockedWhileCalled);
			Assert.True(hmi.Form.menuBar.Enabled && hmi.Form.softKeyBar.Enabled);
		}

		[Fact]
		public void CommandHandledByASubscriberIsNotRunAgain()
		{
			Hmi hmi = new Hmi();
			CrossLogCommands.SetLogOption(true);
			CommandCalledEventArgs called = null;
			// Marking the call handled in CommandCalling keeps the command from running: the "OFF"
			// call leaves logging on. CommandCalled is still raised and reports Handled.
			hmi.Commands.CommandCalling += (s, e) => e.Handled = true;
			hmi.Commands.CommandCalled += (s, e) => called = e;

			hmi.Invoke(HMI_MP.CrossLogOn, "OFF");

			Assert.True(CrossLogCommands.Logging);
			Assert.True(called.Handled);
		}

		[Fact]
		public void KrcPlugInIsLoadedAndInvoked()
		{
			Hmi hmi = new Hmi();
			CrossLogCommands.SetLogOption(true);
			// Clearing the log makes Lines[0] the plug-in's own entry. KrcPlugIn writes its name,
			// the procedure number and the parameters joined by spaces, giving "KrcRobotLogic 7
			// a,b"; only the end of the line is compared.
			CrossLogCommands.ClearCrossLog();
			CommandCalledEventArgs called = null;
			hmi.Commands.CommandCalled += (s, e) => called = e;

			hmi.Invoke("KrcRobotLogic", 7, "a,b");

			Assert.EndsWith("KrcRobotLogic 7 a,b", (string)CrossLogCommands.Lines[0]);
			Assert.True(called.Handled);
		}

		[Fact]
		public void DisplayPlugInIsShownByItsCommand()
		{
			Hmi hmi = new Hmi();

			// The editor plug-in hands its command on to ShowPlugIn, which makes its display the
			// layouter's current one.
			hmi.Invoke("Editor", 1);

			Assert.Same(hmi.Loader["Editor"].PlugIn, hmi.Form.windowLayouter.CurrentDisplay);
		}

		[Fact]
		public void UnknownModuleIsNotHandledAndFailingCommandGivesCommandFailed()
		{
			Hmi hmi = new Hmi();
			CommandCalledEventArgs called = null;
			hmi.Commands.CommandCalled += (s, e) => called = e;

			// An unknown module still raises CommandCalled, with Handled false, and adds no
			// message.
			hmi.Invoke("NoSuchModule", 1);
			Assert.False(called.Handled);
			Assert.Empty(hmi.Messages.Items);

			// This call fails, and the failure comes back as a CommandFailed message whose first
			// parameter is the map name.
			hmi.Invoke(HMI_MP.ShowPlugIn);

			string[] failure = hmi.Message("CommandFailed").Parameters;
			Assert.Equal("HMI", failure[0]);
			Assert.StartsWith("HMI#5000 (", failure[1]);
		}

		// Soft key bars follow the current display; an unknown one falls back to STANDARD SKLCLOSE.
		[Fact]
		public void SoftKeyBarComesOnlyFromTheCurrentDisplay()
		{
			Hmi hmi = new Hmi();
			int changing = 0, changed = 0;
			// All three calls below raise SoftKeyBarChanging (3), but only the second changes the
			// bar (1). The first comes from a Button that is not the current display, and the
			// third asks again for the fallback bar that is already shown.
			hmi.Commands.SoftKeyBarChanging += (s, e) => changing++;
			hmi.Commands.SoftKeyBarChanged += (s, e) => changed++;
			object current = hmi.Form.windowLayouter.CurrentDisplay;

			hmi.Commands.SetSoftKeyBar(new Button(), new SoftKeyBarEventArgs(new SoftKeyBar("STANDARD", "SKLCLOSE")));
			Assert.Contains("skOpen", Hmi.Shown(hmi.Form.softKeyBar));
			hmi.Commands.SetSoftKeyBar(current, new SoftKeyBarEventArgs(new SoftKeyBar("NO", "SUCHBAR")));
			Assert.Equal(new[] { "skAccept", "skClose", "skHelp" }, Hmi.Shown(hmi.Form.softKeyBar));
			hmi.Commands.SetSoftKeyBar(current, new SoftKeyBarEventArgs(new SoftKeyBar("NO", "SUCHBAR")));

			Assert.Equal(3, changing);
			Assert.Equal(1, changed);
		}

		[Fact]
		public void DynamicSoftKeyBarAndMenuBarAreShownAndKeptOverAReinit()
		{
			Hmi hmi = new Hmi();
			int menuChanging = 0, menuChanged = 0;
			hmi.Commands.MenuKeyBarChanging += (s, e) => menuChanging++;
			hmi.Commands.MenuKeyBarChanged += (s, e) => menuChanged++;
			// The null slot leaves SK1 out, so only SK2 is shown, and it carries the text "Two".
			SoftKeyButton[] buttons = { null, new SoftKeyButton("Two", new ModulProcIdentifyer("HMI", 53), 0) };

			hmi.Commands.SetSoftKeyBar(hmi.Form.windowLayouter.CurrentDisplay, new SoftKeyBarEventArgs(new SoftKeyBar(buttons)));
			hmi.Commands.SetMenuBar(this, new MenuBarEventArgs(new MenuBarIdentifyer("HMI", "VIEW")));
			// After the reinit, both bars still show what was set before it. The menu events stay
			// at one each, so the reinit raises neither of them.
			hmi.Form.commands.ReinitCommandBars(Config.CommandKeyIni.MenuKeyIniFullPath, Config.CommandKeyIni.MenuKeyUserIniFullPath,
				Config.CommandKeyIni.SoftKeyIniFullPath, Config.CommandKeyIni.SoftKeyUserIniFullPath);

			Assert.Equal(new[] { "SK2" }, Hmi.Shown(hmi.Form.softKeyBar));
			Assert.Equal("Two", hmi.Form.softKeyBar.Controls[0].Text);
			Assert.Contains("miSaveCrossLog", Hmi.Shown(hmi.Form.menuBar));
			Assert.Equal(1, menuChanging);
			Assert.Equal(1, menuChanged);
		}

		[Fact]
		public void MissingIniFileGivesConfigFileNotFound()
		{
			Hmi hmi = new Hmi();

			// Only the user menu file is missing. The message names that path, and the menu bar is
			// still built from the other file, so it shows miFile.
			hmi.Form.commands.ReinitCommandBars(Config.CommandKeyIni.MenuKeyIniFullPath, "/no/menu.ini",
				Config.CommandKeyIni.SoftKeyIniFullPath, Config.CommandKeyIni.SoftKeyUserIniFullPath);

			Assert.Equal(new[] { "/no/menu.ini" }, hmi.Message("ConfigFileNotFound").Parameters);
			Assert.Contains("miFile", Hmi.Shown(hmi.Form.menuBar));
		}

		// Enabling states are kept and replayed when a bar initializes again.
		[Fact]
		public void EnablingIsReplayedAfterTheBarsInitializeAgain()
		{
			Hmi hmi = new Hmi();
			// "hmi" in lower case still reaches the HMI entries. EnableModulProcAll turns off
			// INLINEFORM's entries as a group, which the test sees in miInlineForm and
			// miShowToolActivate.
			hmi.Commands.EnableModulProc(this, new EnableModulProcEventArgs("hmi", (short)HMI_MP.StartProcess, false));
			hmi.Commands.EnableModulProcAll(this, new EnableModulProcEventArgs("INLINEFORM", 0, false));
			hmi.Commands.CheckModulProc(this, new CheckModulProcEventArgs("HMI", (short)HMI_MP.CrossLogOn, true));
			hmi.Commands.EnableButton(this, new EnableButtonEventArgs("skOpen", false));

			// RefreshLangDB is the trigger for the new initialization. The assertions check that
			// each stored state lands on the new entries, and that only the named procedure is
			// disabled, since miStartProcessWO stays enabled.
			hmi.Form.model.Language.RefreshLangDB();

			KeyBar menu = hmi.Form.menuBar;
			Assert.False(Hmi.Entry(menu, "miStartProcess").Enabled);
			Assert.True(Hmi.Entry(menu, "miStartProcessWO").Enabled);
			Assert.False(Hmi.Entry(menu, "miInlineForm").Enabled);
			Assert.False(Hmi.Entry(menu, "miShowToolActivate").Enabled);
			Assert.True(Hmi.Entry(menu, "miCrossLogOn").Checked);
			Assert.False(hmi.Form.softKeyBar.Controls["skOpen"].Enabled);
			Assert.True(hmi.Form.softKeyBar.Controls["skHelp"].Enabled);
		}

		[Fact]
		public void CommandsStateReplaysItsStatesToANewSubscriber()
		{
			CommandsState states = new CommandsState();
			states.EnableCommand(new EnableModulProcEventArgs("HMI", 11, true));
			// The two states for HMI 11 replay as one, the last (False), and each handler gets the
			// stored states as it subscribes. No button state is stored, so EnableButtonEvent adds
			// nothing, giving "HMI11False/HMI52True".
			states.EnableCommand(new EnableModulProcEventArgs("HMI", 11, false));
			states.CheckCommand(new CheckModulProcEventArgs("HMI", 52, true));
			string replayed = "";

			states.EnableCommandEvent += (m, id, on) => replayed += m + id + on;
			states.CheckCommandEvent += (m, id, on) => replayed += "/" + m + id + on;
			states.EnableButtonEvent += (b, on) => replayed += "/" + b;

			Assert.Equal("HMI11False/HMI52True", replayed);
		}
	}
}
