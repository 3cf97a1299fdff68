/*
 * Creates status bar panel contents by name for the status bar. The name is matched without regard
 * to case against two known kinds, and the result is one of two contents types built from the
 * given parameters. Any failure gives null instead of an exception.
 */
using System;
using System.Collections.Specialized;
using System.Drawing.Imaging;
using System.Windows.Forms;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.KRCStatusBar;
using BelneVel.PlugIn.XEditor;

namespace BelneVel.HMI.KRCPanelProvider
{
	/// <summary>Provides contents for the status bar.</summary>
	public sealed class HMIPanelProvider : IPanelContentsProvider
	{
		#region Fields ***************************************************************

		/// <summary>
		/// Enum.Parse with ignoreCase matches these names, so "xeditip" selects XeditIP.
		/// </summary>
		private enum PanelContentsNames
		{
			XeditIP,
			ProIPName
		}

		#endregion Fields

		#region Static Methods *******************************************************

		#endregion Static Methods

		#region Constructors / Destructor ********************************************

		//========================================================================
		/// <summary>Initializes a new instance of the <see cref="HMIPanelProvider"/> class.</summary>
		public HMIPanelProvider()
		{
		}

		#endregion Constructors / Destructor

		#region Properties ***********************************************************



		#endregion Properties

		#region Methods **************************************************************

		/// <summary>Returns a panel content objects.</summary>
		/// <param name="contentsName">The name of the contens.</param>
		/// <param name="parameter">A collection of parameters for the selected panel contents.</param>
		public PanelContents GetPanelContents(string contentsName, System.Collections.Specialized.NameValueCollection parameter)
		{	PanelContents retVal		= null;

			// Enum.Parse also accepts numeric text: "1" selects ProIPName, while "5" parses but
			// matches no case and returns null. An unknown name, or an exception from Create, is
			// caught and also gives null.
			try
			{	switch((PanelContentsNames)Enum.Parse(typeof(PanelContentsNames), contentsName, true))
				{
					case PanelContentsNames.XeditIP: retVal = XeditIPContents.Create(parameter); break;
					case PanelContentsNames.ProIPName: retVal = XeditProIPNameContents.Create(parameter); break;
				}
				return retVal;
			}
			catch (Exception)
			{	return null;
			}
		}

		#endregion Methods
	}
}
