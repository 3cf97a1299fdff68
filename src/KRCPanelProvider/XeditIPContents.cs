/*
 * Builds the status bar text that shows the editor's current program line. It listens for program
 * state changes of the editor interpreter and for marker moves in the editor, stores the latest
 * state and line, and sets a dirty flag. Refresh rebuilds the text only when the flag is set. The
 * editor reference is a static field set from outside. The subscription to its marker event waits
 * until the first Refresh after that field becomes non-null.
 */
using System.ComponentModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.KRCStatusBar;
using BelneVel.PlugIn.XEditor;

namespace BelneVel.HMI.KRCPanelProvider
{
	internal class XeditIPContents : PanelContents
	{
		#region Static Methods *******************************************************

		//========================================================================
		/// <summary>Creates <see cref="XeditIPContents"/> objects.</summary>
		/// <param name="parameter">A collection of parameters.</param>
		internal static XeditIPContents Create(NameValueCollection parameter)
		{	string format = parameter["format"];
			if (format == null) format = "IP={0}";
			return new XeditIPContents(format);
		}
		#endregion Static Methods

		#region Fields ***************************************************************

		private string format;

		/// <summary>
		/// The robot comes from the RobotImpl singleton, not from the provider's parameters.
		/// </summary>
		BelneVel.KRCModel.Robot.IRobot robot		= RobotImpl.Instance;

		/// <summary>
		/// Becomes true once this instance has subscribed to the editor's marker event in Refresh.
		/// </summary>
		bool init									= false;
		/// <summary>
		/// Starts true so that the first Refresh after subscribing computes the text.
		/// </summary>
		bool dirty									= true;
		/// <summary>
		/// The last program state reported by the editor interpreter; until the first event it is
		/// the enum default.
		/// </summary>
		ProStates current;
		short currentLine;

		#endregion Fields

		#region Constructors / Destructor ********************************************

		//========================================================================
		/// <summary>Initializes a new instance of the <see cref="XeditIPContents"/> class.</summary>
		/// <param name="format">The format of <see cref="PanelContents.Text"/>.</param>
		private XeditIPContents(string format)
		{	this.format = format;
			this.Text = string.Empty;

			// The subscription is made here and removed in Dispose, so every instance must be
			// disposed to stop receiving events.
			robot.Interpreters[InterpreterTypes.Editor].ProgramStateChanged += new ProgramStateChangedEventHandler(this.OnProgramStateChanged);
		}

		/// <override></override>
		protected override void Dispose(bool disposing)
		{	robot.Interpreters[InterpreterTypes.Editor].ProgramStateChanged -= new ProgramStateChangedEventHandler(this.OnProgramStateChanged);

			// This unsubscribes from the editor only if a reference is set.
			if (xedit != null)
			{	xedit.MarkerSet2Satz -= new MarkerSet2SatzEventHandler(this.OnMarkerSet2Satz);
			}
			base.Dispose(disposing);
		}

		#endregion Constructors / Destructor

		#region Methods **************************************************************

		//========================================================================
		/// <summary>Refreshes itself.</summary>
		public override void Refresh()
		{	if (!init)
			{	if (xedit == null)
				{	return;
				}

				// The subscription happens once, on the first Refresh that finds the editor set;
				// until then Refresh returns with the text empty.
				xedit.MarkerSet2Satz += new MarkerSet2SatzEventHandler(this.OnMarkerSet2Satz);
				init = true;
			}

			// Events only record data, and the text is rebuilt only here, so a Refresh without a
			// new event does not reformat.
			if (!dirty) return;
			dirty = false;

            if (xedit == null)
            {   this.Text = string.Empty;
            }
            else
            {   switch (current)
                {
                    case ProStates.Breakpoint:
                    case ProStates.Reset:
                    case ProStates.Stopped:
                    case ProStates.Running:
                        if (currentLine > 0)
                            this.Text = string.Format(format, currentLine);
                        else
                            this.Text = string.Empty;
                        break;

                    default:
                        this.Text = string.Empty;
                        break;
                }
            }
		}

		/// <summary>Handles the ProgramStateChanged event of the Interpreter.</summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="ea">A ProgramStateChangedEventArgs that contains the event data.</param>
		private void OnProgramStateChanged(object sender, ProgramStateChangedEventArgs ea)
		{	dirty = true;
			current = ea.NewProState;
		}

		/// <summary>Handles the MarkerSet2Satz event of the xedit object.</summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="ea">A LineNumberChangedEventArgs that contains the event data.</param>
		private void OnMarkerSet2Satz(object sender, LineNumberChangedEventArgs ea)
		{	dirty = true;
			// Only the newest line is kept; earlier marker moves before a Refresh are overwritten.
			currentLine = ea.newLineNumber;
		}

		#endregion Methods

		#region Nested Types *********************************************************

        /// <summary>
        /// Shared by all instances and assigned by the editor side; when it is null, instances wait
        /// in Refresh without subscribing.
        /// </summary>
        internal static BelneVel.PlugIn.XEditor.IXEditor xedit = null;   // static reference -> set by Xedit

		#endregion Nested Types
	}
}
