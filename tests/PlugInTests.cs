/*
 * Checks the navigator and editor plug-ins and the status bar panels that show the editor's
 * program line and program name. Navigator points the shared navigator plug-in at a folder and
 * refreshes it, and Folder makes a fresh temp folder whose files each hold their own name. Tests
 * drive the plug-ins through HMI commands or direct calls, then read the current display, soft
 * keys and panel text. Program states set on Hmi.Robot's interpreters drive the editor's debug
 * mode and what the panels show.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BelneVel.HMI.KRCPanelProvider;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.Loader;
using BelneVel.PlugIn.Editor;
using Xunit;

namespace BelneVel.HMI.Tests
{
	public class PlugInTests
	{
		private static NavigatorPlugIn Navigator(Hmi hmi, string folder)
		{
			NavigatorPlugIn navigator = (NavigatorPlugIn)hmi.Loader["Navigator"].PlugIn;
			navigator.Folder = folder;
			// The refresh fills Files from the folder, which must happen before a test selects an
			// entry.
			navigator.RefreshDirectory();
			return navigator;
		}

		private static string Folder(params string[] files)
		{
			string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "nav" + Guid.NewGuid())).FullName;
			// Each file holds its own name, so the editor text shows which file was opened.
			foreach (string file in files) File.WriteAllText(Path.Combine(folder, file), file);
			return folder;
		}

		// A file chosen in the navigator opens in the editor; closing it returns to the navigator.
		[Fact]
		public void ChosenFileOpensInTheEditorAndItsClosingRefreshesTheNavigator()
		{
			Hmi hmi = new Hmi();
			string folder = Folder("weld.src");
			NavigatorPlugIn navigator = Navigator(hmi, folder);
			navigator.Files.SelectedItem = "weld.src";

			// Accepting with a file selected in the navigator opens that file in the editor.
			hmi.Invoke(HMI_MP.CloseAndAcceptActDisplay);

			EditorPlugIn editor = (EditorPlugIn)hmi.Loader["Editor"].PlugIn;
			Assert.Same(editor, hmi.Form.windowLayouter.CurrentDisplay);
			Assert.Equal("weld.src", editor.Buffer.Text);
			// While the editor is open, the text of the navigator's second control ends with
			// "editor active".
			Assert.EndsWith("editor active", navigator.Controls[1].Text);

			// A file added while the editor is open shows that closing the editor refreshes the
			// navigator's list.
			File.WriteAllText(Path.Combine(folder, "new.dat"), "");
			hmi.Invoke(HMI_MP.CloseAndCancelActDisplay);
			Assert.False(editor.Visible);
			Assert.Same(navigator, hmi.Form.windowLayouter.CurrentDisplay);
			Assert.Contains("skOpen", Hmi.Shown(hmi.Form.softKeyBar));
			Assert.Contains("new.dat", navigator.Files.Items.Cast<string>());
			Assert.Equal("Navigator", navigator.Controls[1].Text);
		}

		[Fact]
		public void ProgramStateChangeSetsTheDebuggerToStep1ButNotWhenStopping()
		{
			Hmi hmi = new Hmi();
			NavigatorPlugIn navigator = Navigator(hmi, Folder("a.src"));
			navigator.Files.SelectedItem = "a.src";
			navigator.Accept();
			EditorPlugIn editor = (EditorPlugIn)hmi.Loader["Editor"].PlugIn;

			// Stopping leaves the debug mode at None, and Running then sets Step1.
			Hmi.Robot.Interpreters[1].ProgramState = ProStates.Stopping;
			Assert.Equal(DebugModes.None, editor.DebugMode);
			Hmi.Robot.Interpreters[1].ProgramState = ProStates.Running;
			Assert.Equal(DebugModes.Step1, editor.DebugMode);

			// Even after Cancel, with CanDebug false, a change to Stopped sets Step1 again.
			editor.Cancel();
			editor.DebugMode = DebugModes.None;
			Assert.False(editor.CanDebug);
			Hmi.Robot.Interpreters[1].ProgramState = ProStates.Stopped;
			Assert.Equal(DebugModes.Step1, editor.DebugMode);
		}

		// The status bar shows the program line and the program name in their states.
		[Fact]
		public void StatusBarShowsProgramLineAndProgramName()
		{
			Hmi hmi = new Hmi();
			EditorPlugIn editor = (EditorPlugIn)hmi.Loader.Load("Editor").PlugIn;
			hmi.Invoke(HMI_MP.ShowPlugIn, "Editor");
			hmi.Form.statusBar.RefreshPanels();

			// Breakpoint in the editor interpreter and Stepping in the program interpreter make
			// both panels show: the line as IP=12, and the name without folder or extension in
			// upper case, WELD.
			Hmi.Robot.Interpreters[InterpreterTypes.Editor].ProgramState = ProStates.Breakpoint;
			Hmi.Robot.Interpreters[InterpreterTypes.Program].ProgramState = ProStates.Stepping;
			editor.SetMarker(12);
			editor.SetIPName(@"C:\KRC\R1\Program\weld.src");
			hmi.Form.statusBar.RefreshPanels();

			Assert.Equal("IP=12", hmi.Form.statusBar.Controls["XeditIP"].Text);
			Assert.Equal("WELD", hmi.Form.statusBar.Controls["ProIPName"].Text);

			// Undefined and Stopped empty both panels.
			Hmi.Robot.Interpreters[InterpreterTypes.Editor].ProgramState = ProStates.Undefined;
			Hmi.Robot.Interpreters[InterpreterTypes.Program].ProgramState = ProStates.Stopped;
			hmi.Form.statusBar.RefreshPanels();
			Assert.Equal("", hmi.Form.statusBar.Controls["XeditIP"].Text);
			Assert.Equal("", hmi.Form.statusBar.Controls["ProIPName"].Text);
		}

		[Fact]
		public void PanelProviderKnowsItsTwoNamesInAnyCaseAndNothingElse()
		{
			HMIPanelProvider provider = new HMIPanelProvider();
			NameValueCollection format = new NameValueCollection();
			format["format"] = "Line {0}";

			// Only lower-case "xeditip" and "1" give contents; "XeditIP", "5" and "Clock" give
			// null.
			Assert.IsType<XeditIPContents>(provider.GetPanelContents("xeditip", format));
			Assert.IsType<XeditProIPNameContents>(provider.GetPanelContents("1", null));
			Assert.Null(provider.GetPanelContents("5", null));
			Assert.Null(provider.GetPanelContents("Clock", null));
			Assert.Null(provider.GetPanelContents("XeditIP", null));
		}

		[Fact]
		public void ProgramNameLosesFolderAndExtensionAndALineOfZeroShowsNothing()
		{
			Hmi hmi = new Hmi();
			EditorPlugIn editor = (EditorPlugIn)hmi.Loader.Load("Editor").PlugIn;
			hmi.Invoke(HMI_MP.ShowPlugIn, "Editor");
			NameValueCollection format = new NameValueCollection();
			format["format"] = "Line {0}";
			// Both contents are created directly with Create, outside the status bar, and
			// refreshed by hand.
			XeditIPContents line = XeditIPContents.Create(format);
			XeditProIPNameContents name = XeditProIPNameContents.Create(null);
			line.Refresh();
			name.Refresh();

			Hmi.Robot.Interpreters[InterpreterTypes.Editor].ProgramState = ProStates.Running;
			Hmi.Robot.Interpreters[InterpreterTypes.Program].ProgramState = ProStates.Go;
			// Marker 0 shows nothing, and "main.sub.src" loses only its last extension, giving
			// MAIN.SUB.
			editor.SetMarker(0);
			editor.SetIPName("main.sub.src");
			line.Refresh();
			name.Refresh();
			Assert.Equal("", line.Text);
			Assert.Equal("MAIN.SUB", name.Text);

			editor.SetMarker(3);
			editor.SetIPName(@"r1\prog");
			line.Refresh();
			name.Refresh();
			Assert.Equal("Line 3", line.Text);
			Assert.Equal("PROG", name.Text);
			line.Dispose();
			name.Dispose();
		}
	}
}
