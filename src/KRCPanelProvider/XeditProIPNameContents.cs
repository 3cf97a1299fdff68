/*
 * Status-bar panel that shows the base name of the program open in the static xedit editor while
 * the program interpreter runs, steps or cancels, and is empty otherwise. The interpreter and
 * editor events only store the new state and set dirty. Refresh applies those changes, and on its
 * first call after xedit is assigned it subscribes to the editor's name changes.
 */
using System;
using System.Collections.Specialized;

using BelneVel.PlugIn.XEditor;
using BelneVel.KRCStatusBar;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Interpreter;


	
namespace BelneVel.HMI.KRCPanelProvider
{
	/// <summary>
	/// Provides a <see cref="BelneVel.KRCStatusBar.PanelContents"/> class that displays xedit program's name.
	/// </summary>
	internal class XeditProIPNameContents : PanelContents
	{
		/// <summary>
		/// Assigned from outside this class; Refresh does nothing until it is non-null.
		/// </summary>
		static internal IXEditor xedit = null;
		IRobot robot; 
		bool init;
		bool dirty;
		string programName;
		string fullProgramName;
		ProStates current;

		internal static XeditProIPNameContents Create(NameValueCollection parameter)
		{
			return new XeditProIPNameContents();
		}

		/// <summary>
		/// Defines the default constructor.
		/// </summary>
		XeditProIPNameContents() 
		: base()
		{
			Text = string.Empty;
			init = false;
			// Starts dirty so the first Refresh after init sets Text.
			dirty = true;
			programName = string.Empty;
			fullProgramName = string.Empty;

			robot = RobotImpl.Instance;
			robot.Interpreters[InterpreterTypes.Program].ProgramStateChanged += new ProgramStateChangedEventHandler(OnProgramStateChanged);
		}

		protected override void Dispose(bool disposing)
		{
			robot.Interpreters[InterpreterTypes.Program].ProgramStateChanged -= new ProgramStateChangedEventHandler(OnProgramStateChanged);
			if (xedit != null) xedit.IPNameChanged -= new IPNameChangedEventHandler(OnIPNameChanged);
			base.Dispose (disposing);
		}


		/// <summary>
		/// Updates the status bar.
		/// </summary>
		public override void Refresh()
		{
			// Until xedit exists, Refresh returns early without touching Text and retries the
			// subscription on the next call.
			if(!init)
			{
				if(xedit == null) return;
				xedit.IPNameChanged += new IPNameChangedEventHandler(OnIPNameChanged);
				init = true;
			}
			if(!dirty) return;
			dirty = false;

			if(xedit == null) 
			{
				Text = string.Empty;
				return;
			}

			// The name is shown only in Go, Step, Cancelling and Stepping; any other state clears
			// the panel.
			switch(current)
			{
				case ProStates.Go:
				case ProStates.Step:
				case ProStates.Cancelling:
				case ProStates.Stepping:
					Text = programName;
					break;
				default:
					Text = string.Empty;
					break;
			}
		}

		void OnProgramStateChanged(object sender, ProgramStateChangedEventArgs ea)
		{
			dirty = true;
			current = ea.NewProState;
		}

		void OnIPNameChanged(object sender, IPNameChangedEvent ea)
		{
			// The comparison ignores case, and the stored name is upper-case, so the panel shows
			// it in upper case.
			if(fullProgramName.ToUpper(System.Globalization.CultureInfo.InvariantCulture) !=  ea.newName.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
			{
				dirty = true;
				fullProgramName = ea.newName.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				
				try
				{
					// For "C:\R1\TEST.SRC" the slash is at 5 and the dot at 10, giving "TEST".
					// With no dot after the last slash, for example "A.B\PROG", the name runs to
					// the end. With no slash it starts at index 0.
					int slashIndex = fullProgramName.LastIndexOf("\\",StringComparison.OrdinalIgnoreCase);
					int dotIndex = fullProgramName.LastIndexOf(".",StringComparison.OrdinalIgnoreCase);

					if(slashIndex < 0) slashIndex = -1;
					if(dotIndex <= slashIndex) dotIndex = fullProgramName.Length;

					int count = dotIndex - (slashIndex+1);

					programName = fullProgramName.Substring(slashIndex+1,count);

				}
				catch(Exception)
				{
					// keep the previous name if the new one cannot be split
				}

			}
				
		}
	}
}
