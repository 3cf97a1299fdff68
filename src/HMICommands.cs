/*
 * Binds operator command identifiers to handler methods and registers the one map under two names,
 * so the model's command dispatcher can call a handler by id and pass it an object[] argument
 * list. The constructor takes the robot, plug-in loader and window layouter services from the
 * model, and the handlers later use them. Starting a process first checks the code page; on a
 * mismatch a yes/no dialog is raised and kept in a field, and that field blocks further starts
 * until the dialog is answered. The other handlers drive plug-in display, the cross log,
 * reinitialization, shutdown, override step toggling and the current plug-in display.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

using BelneVel.Loader;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Commands;
using BelneVel.KRCModel.CrossKrc;
using BelneVel.KRCModel.Messages;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.KRCModel.Language;
using BelneVel.KCPKeyHandling;
using BelneVel.WindowLayout;

/// <summary>Namespace for the LANDALIA hmi</summary>
namespace BelneVel.HMI
{
	/// <summary>
	/// Summary description for HmiCommands.
	/// </summary>
	public class HmiCommands
	{
		#region Fields ***************************************************************

        /// <summary>
        /// Source of services, messages, command invocation and meta path expansion for every
        /// handler.
        /// </summary>
        BelneVel.KRCModel.IKRCModel krcModel;
        BelneVel.KRCModel.Robot.IRobot robot;
        /// <summary>
        /// Used to load and show plug-ins by name or role; the handlers use it without a null
        /// check.
        /// </summary>
        BelneVel.Loader.IPlugInLoader pluginLoader;
		/// <summary>
		/// Supplies the current plug-in display that the external dialog commands act on.
		/// </summary>
		BelneVel.WindowLayout.IWindowLayouter windowLayout;

		/// <summary>
		/// The open code page question. While it is non-null, StartProcess ignores new requests.
		/// OnAnswerStartProcess sets it back to null whatever the answer is.
		/// </summary>
		BelneVel.KRCModel.Messages.DialogData startProcessWithOtherLanguageDialog;

		/// <summary>
		/// Table from command id to delegate; it is filled once in the constructor and then handed
		/// to the model.
		/// </summary>
		private BelneVel.KRCModel.Commands.CommandMap hmiCommands = new BelneVel.KRCModel.Commands.CommandMap();

		#endregion Fields

		#region Constructors *********************************************************

        public HmiCommands(BelneVel.KRCModel.IKRCModel model)
		{
			this.krcModel = model;
            // The services are fetched once and cast to their interfaces. The model must provide
            // them before any command arrives, because the handlers dereference them directly.
            this.robot = (BelneVel.KRCModel.Robot.IRobot)krcModel.GetService(typeof(BelneVel.KRCModel.Robot.IRobot));
            this.pluginLoader = (BelneVel.Loader.IPlugInLoader)krcModel.GetService(typeof(BelneVel.Loader.IPlugInLoader));
			this.windowLayout = (BelneVel.WindowLayout.IWindowLayouter)krcModel.GetService(typeof(BelneVel.WindowLayout.IWindowLayouter));

			// Both override step ids share OvStepToggel. The argument, not the id, decides whether
			// the jog or the program override is toggled.
			hmiCommands.AddRange ( new CommandItem[]
			{
				new CommandItem ((short) HMI_MP.ChangeOnlineOpt,			new CommandItem.CommandDelegate(this.ChangeOnlineOpt)),
				new CommandItem ((short) HMI_MP.ArchiveNet, 				new CommandItem.CommandDelegate(this.ArchiveNet)),
				new CommandItem ((short) HMI_MP.RestoreNet,   				new CommandItem.CommandDelegate(this.RestoreNet)),

				new CommandItem ((short) HMI_MP.StartProcess,				new CommandItem.CommandDelegate(this.StartProcess)),
				new CommandItem ((short) HMI_MP.StartProcessWOCultureTest,	new CommandItem.CommandDelegate(this.StartProcessWOCultureTest)),

				new CommandItem ((short) HMI_MP.ShowNavigator, 			new CommandItem.CommandDelegate(this.ShowNavigator)),
				new CommandItem ((short) HMI_MP.ShowPlugIn, 				new CommandItem.CommandDelegate(this.ShowPlugIn)),

				new CommandItem ((short) HMI_MP.ShowCrossWindow, 			new CommandItem.CommandDelegate(this.ShowCrossWindow)),
				new CommandItem ((short) HMI_MP.SaveCrossLog, 			new CommandItem.CommandDelegate(this.SaveCrossLog)),
				new CommandItem ((short) HMI_MP.CrossLogOn, 					new CommandItem.CommandDelegate(this.CrossLogOn)),
				new CommandItem ((short) HMI_MP.ClearCrossLog, 			new CommandItem.CommandDelegate(this.ClearCrossLog)),

				new CommandItem ((short) KCPKeyHandling.KCPActions.BOF_REINIT,			new CommandItem.CommandDelegate(this.BofReinit)),
				new CommandItem ((short) KCPKeyHandling.KCPActions.BOF_EXIT, 			new CommandItem.CommandDelegate(this.OnBofExit)),

				new CommandItem ((short) KCPKeyHandling.KCPActions.OV_STEP_TOGGLE_01 ,	new CommandItem.CommandDelegate(this.OvStepToggel)),
				new CommandItem ((short) KCPKeyHandling.KCPActions.OV_STEP_TOGGLE_02 ,	new CommandItem.CommandDelegate(this.OvStepToggel)),

                new CommandItem ((short) HMI_MP.ApplyActDisplay,     		new CommandItem.CommandDelegate(this.ApplyActDisplay)),
                new CommandItem ((short) HMI_MP.CloseAndAcceptActDisplay,  new CommandItem.CommandDelegate(this.CloseAndAcceptActDisplay)),
                new CommandItem ((short) HMI_MP.CloseAndCancelActDisplay,	new CommandItem.CommandDelegate(this.CloseAndCancelActDisplay)),
                new CommandItem ((short) HMI_MP.RequestHelp,     				new CommandItem.CommandDelegate(this.RequestHelp))
			});

			// The same map instance is registered under both names, so a command sent to either
			// name runs the same handler.
			krcModel.Commands.AddCommandMap("HMI"   , hmiCommands);
			// Kompatibilitaet zu KR C1
			krcModel.Commands.AddCommandMap("RAHMEN", hmiCommands);

		}

		#endregion Constructors

		#region Event Handling *******************************************************

		#endregion Event Handling

		#region HMI Command Methods **************************************************

        /// <summary>
        /// Shows the UI plug-in that is current now, or the primary one if none is current. If
        /// neither exists, nothing happens.
        /// </summary>
        private void ShowNavigator(object[] arguments)
        {
            // to retrive the current plugingdata is a little workaround.
            // until the different navigators are instanciated as plugins this has to be kept
            BelneVel.Loader.PlugInData current = pluginLoader.GetCurrentPlugIn(PlugIn.PlugInRole.UserInterface);

            if (current == null)
                current = pluginLoader.GetPrimaryPlugIn(PlugIn.PlugInRole.UserInterface);

            if (current != null) pluginLoader.ShowPlugIn(current);
        }

        /// <summary>
        /// arguments[0] is the plug-in name and must be present. The remaining arguments are
        /// forwarded as display parameters; for example {"Name", 5, "x"} forwards {5, "x"}, and
        /// {"Name"} forwards an empty array.
        /// </summary>
        private void ShowPlugIn(object[] arguments)
        {
            object[] parameters;
            if (arguments.Length > 1)
            {
                parameters = new object[arguments.Length - 1];
                Array.Copy(arguments, 1, parameters, 0, arguments.Length - 1);

            }
            else
                parameters = new object[0];

            // A load that returns null, or a plug-in without a display, leads to the
            // LoadPlugInFailed info message with the requested name.
            BelneVel.Loader.PlugInData plugin = pluginLoader.Load(arguments[0].ToString());
            if (plugin != null && plugin.PlugInDisplay != null)
            {
                // A plug-in opened by command is never left in the navigator size; NavSize is
                // switched to Full before it is shown.
                if (plugin.PlugInDisplay.DisplayMode == PlugIn.DispMode.NavSize)
                    plugin.PlugInDisplay.DisplayMode = PlugIn.DispMode.Full;
                pluginLoader.ShowPlugIn(plugin, parameters);
            }
            else
                MessageHelper.SendInfo(Messages.LoadPlugInFailed, arguments[0].ToString());

        }

		/// <summary>
		/// hmi command - archive list of files including network information
		/// </summary>
		/// <param name="arguments">
		/// the files to archive, meta-expanded; each is copied into the net archive folder
		/// </param>
		private void ArchiveNet(object[] arguments)
		{
			string folder = NetArchiveFolder();
			foreach (object file in arguments)
			{
				string fileName = krcModel.ExpandMetaPath(file.ToString());
				System.IO.File.Copy(fileName, System.IO.Path.Combine(folder, System.IO.Path.GetFileName(fileName)), true);
			}
		}
		/// <summary>
		/// hmi command - restore list of files including network information from an archive
		/// </summary>
		/// <param name="arguments">
		/// the files to restore, meta-expanded; each is copied back from the net archive folder
		/// </param>
		private void RestoreNet(object[] arguments)
		{
			string folder = NetArchiveFolder();
			foreach (object file in arguments)
			{
				string fileName = krcModel.ExpandMetaPath(file.ToString());
				System.IO.File.Copy(System.IO.Path.Combine(folder, System.IO.Path.GetFileName(fileName)), fileName, true);
			}
		}

		/// <summary>
		/// The net archive folder: the default value of the registry key that enables the
		/// ArchiveNet and RestoreNet entries.
		/// </summary>
		private static string NetArchiveFolder()
		{
			using (Microsoft.Win32.RegistryKey net = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(CommandStateManager.NetArchiveKey))
			{
				return net.GetValue("").ToString();
			}
		}


		/// <summary>
		/// start a excutable process
		/// </summary>
		/// <param name="arguments">
		/// nothing
		/// </param>
		private void StartProcess(object[] arguments)
		{
			// A question is already open, so this request is dropped rather than queued.
			if (startProcessWithOtherLanguageDialog != null) return;

			// If the code pages match, the process starts at once. Otherwise the operator
			// confirms, and the start continues asynchronously in OnAnswerStartProcess.
			if (this.IsCultureCompatible() == true)
				this.StartProcessInternal(arguments);
			else
			{
				// The buttons are "Yes" then "No", so answer index 0 means Yes.
				this.startProcessWithOtherLanguageDialog = MessageHelper.CreateDialog(DialogMessages.StartProcessWithOtherLanguage, "Yes","No","","","","","");
				// Tag carries the original arguments to the answer handler, because the start
				// happens only after the operator has replied.
				this.startProcessWithOtherLanguageDialog.Tag = arguments;
				this.startProcessWithOtherLanguageDialog.Answered += new MessageEventHandler(this.OnAnswerStartProcess);
				this.krcModel.Messages.Add (this.startProcessWithOtherLanguageDialog);
			}
		}


		/// <summary>Handles the answer of the dialog.</summary>
		private void OnAnswerStartProcess(object sender, MessageEventArgs ea)
		{	int answer								= this.startProcessWithOtherLanguageDialog.Answer;
			// Answer and arguments are read before the field is cleared on the next step.
			object[] arguments						= (object[]) this.startProcessWithOtherLanguageDialog.Tag;

			// Clearing the field first lets StartProcess accept new requests again, whether or not
			// this one goes ahead.
			this.startProcessWithOtherLanguageDialog= null;

			// Only the first button (Yes) starts the process; any other answer just discards the
			// request.
			if (answer == 0)
			{	this.StartProcessInternal(arguments);
			}
		}

		/// <summary>
		/// start a excutable process with no culture proof
		/// </summary>
		/// <param name="arguments">
		/// nothing
		/// </param>
		private void StartProcessWOCultureTest(object[] arguments)
		{
			// Skips both the code page check and the pending-dialog guard.
			this.StartProcessInternal(arguments);
		}

		/// <summary>
		/// arguments[0] is the program path, meta-expanded by the model; with no arguments nothing
		/// happens. arguments[1] becomes the command line only when there are exactly two
		/// arguments; with three arguments the second one is ignored.
		/// </summary>
		private void StartProcessInternal(object[] arguments)
		{
			string fileName = "";

			if (arguments.Length > 0)
				fileName = this.krcModel.ExpandMetaPath(arguments[0].ToString());
			else
				return;

			Program program = new Program(fileName);

			if (arguments.Length == 2 && arguments[1] != null)
				program.Arguments = arguments[1].ToString();

			try
			{
				// Only FileNotFoundException is handled here; any other exception from Activate
				// reaches the command dispatcher.
				program.Activate();
			}
			catch(System.IO.FileNotFoundException exc)
			{
				// The operator sees the expanded file name and the exception text, and Trace.Fail
				// sends the full exception to the trace listeners.
				MessageHelper.SendInfo(Messages.StartProcessFailed, fileName, exc.Message);
				Trace.Fail(exc.ToString());
			}
		}

		/// <summary>
		/// detects whethe we are running under a culture different from english
		/// </summary>
		/// <returns>true, if we are running under english</returns>
		private bool IsCultureCompatible()
		{
			// In .NET Framework, Encoding.Default is the system ANSI code page. It is compared
			// with the ANSI code page of the current UI culture, so system 1252 with a culture on
			// 1252 passes, while a culture on 1251 raises the dialog.
			int systemCodePage = System.Text.Encoding.Default.CodePage;
			int cultureCodePage = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ANSICodePage;

			return (systemCodePage == cultureCodePage);
		}


		/// <summary>
		/// hmi command - shutdown hmi
		/// </summary>
		/// <param name="arguments">
		/// nothing
		/// </param>
		private void OnBofExit(object[] arguments)
		{
			// The shutdown is traced and marked in the boot log as a power-off with a timestamp
			// before Application.Exit closes the forms and ends the message loops.
			Trace.WriteLine("HMI Shutdown : OnBofExit called.");
			BootLog.SetPowerOff(true);
			BootLog.WriteTimeStamp("HmiCommands", "OnBofExit");
            Application.Exit();
		}

		/// <summary>
		/// hmi command - reinitialize hmi
		/// </summary>
		/// <param name="arguments">
		///
		/// </param>
		private void BofReinit(object[] arguments)
		{
			// The state message is shown for the whole reinitialization and removed in finally,
			// even when a step throws.
			MessageData busyMessage = MessageHelper.SendState(Messages.ReInitializationInProgress);

			try
			{
				// The short sleep and DoEvents let the UI paint the busy message before the long
				// steps. DoEvents between the steps keeps the window responsive.
				System.Threading.Thread.Sleep(100);
				Application.DoEvents();
				// The order is: language database, then the command bars reloaded from the four
				// ini files resolved by Config, then the robot logic procedure, then the external
				// axis reconfiguration. The casts require krcModel.Commands to be a CommandsImpl.
				krcModel.Language.RefreshLangDB();
				Application.DoEvents();
				((CommandsImpl)krcModel.Commands).ReinitCommandBars(Config.CommandKeyIni.MenuKeyIniFullPath,
														Config.CommandKeyIni.MenuKeyUserIniFullPath,
														Config.CommandKeyIni.SoftKeyIniFullPath,
														Config.CommandKeyIni.SoftKeyUserIniFullPath);
				Application.DoEvents();
				krcModel.Commands.Invoke(new ModulProcIdentifyer("KrcRobotLogic", 100));
				((CommandsImpl)krcModel.Commands).ReconfigExtAxis();
			}
			finally
			{
				if (busyMessage != null) busyMessage.Remove();
			}
		}

		/// <summary>
		/// hmi command - Toggels/Increment of override StepValue
		/// </summary>
		/// <param name="arguments">
		/// 0  =  OVJOG, OVPRO
		/// </param>
		private void OvStepToggel(object[] arguments)
		{
			// Exactly one argument is required; otherwise the command does nothing.
			if (arguments.Length != 1)	return;

			// The match ignores case and does not depend on the culture, so "ovjog" works too.
			// Unknown values do nothing.
			switch (arguments[0].ToString().ToUpper(System.Globalization.CultureInfo.InvariantCulture))
			{
				// true toggles the jog override step and false the program override step.
				case "OVJOG": ((CommandsImpl)krcModel.Commands).ToggleOVStep(true); break;
				case "OVPRO": ((CommandsImpl)krcModel.Commands).ToggleOVStep(false); break;
			}
		}

		/// <summary>
		/// hmi command - show the cross window
		/// </summary>
		/// <param name="arguments">
		/// argument[0]  =  "MAXIMIZED" -> show as window
		///                "MINIMIZED" -> show minimized
		///                "NORMAL" -> show as navigator
		/// </param>
		private void ShowCrossWindow(object[] arguments)
		{
			// With no argument, or with more than one, the log is shown as ShowNormal.
			CrossLogCommands.ShowLogType show = CrossLogCommands.ShowLogType.ShowNormal;

			if (arguments.Length == 1)
			{
				switch (arguments[0].ToString().ToUpper(System.Globalization.CultureInfo.InvariantCulture))
				{
					// "MAXIMIZED", "MAX" and "2" all give ShowNormal, the same result as the
					// no-argument case.
					case "MAXIMIZED":
					case "MAX":
					case "2":
						show = CrossLogCommands.ShowLogType.ShowNormal;
						break;

					case "MINIMIZED":
					case "MIN":
					case "1":
						show = CrossLogCommands.ShowLogType.ShowAsMinimized;
						break;

					case "NORMAL":
					case "0":
						show = CrossLogCommands.ShowLogType.ShowAsNavigator;
						break;

					// Any unrecognized single argument, for example "FOO", falls back to the
					// navigator view.
					default:
						show = CrossLogCommands.ShowLogType.ShowAsNavigator;
						break;
				}
			}

			CrossLogCommands.ShowLog(show);
		}

		/// <summary>
		/// hmi command - Save the cross logging as an file
		/// </summary>
		/// <param name="arguments">
		/// default : "%InstallationDir%\roboter\log\crosslog.cl3"
		/// argument[0]  =  filename
		/// </param>
		private void SaveCrossLog(object[] arguments)
		{
			// This default is used when there is not exactly one argument. The placeholder is
			// resolved by ExpandMetaPath below.
			string filename = @"%InstallationDir%\roboter\log\crosslog.cl3";
			if (arguments.Length == 1)
			{
				filename = arguments[0].ToString();
			}

			// The expansion runs inside the try, so a KRCException from either the expansion or
			// the save becomes an operator message. On success the info shows the expanded name.
			try
			{
				string fullname = this.krcModel.ExpandMetaPath(filename);
				CrossLogCommands.SaveCrossLog(fullname);
				MessageHelper.SendInfo(Messages.CrossLogSavedOk, fullname);
			}
			catch (KRCException e)
			{
				krcModel.Messages.Add(e.MessageData);
			}
		}

		/// <summary>
		/// hmi command - clear the cross logging
		/// </summary>
		/// <param name="arguments">
		/// Nothing
		/// </param>
		private void ClearCrossLog(object[] arguments)
		{
			// A KRCException while clearing is posted to the message list, and the success info is
			// then skipped.
			try
			{
			    CrossLogCommands.ClearCrossLog();
                MessageHelper.SendInfo(Messages.CrossLogClearedOk);
			}

			catch (KRCException e)
			{
				krcModel.Messages.Add(e.MessageData);
			}
		}

		/// <summary>
		/// hmi command - set the cross logging
		/// </summary>
		/// <param name="arguments">
		/// default true
		/// argument[0] =  "true"  -> logging on
		///                "false" -> logging off
		/// </param>
		private void CrossLogOn(object[] arguments)
		{
			// Logging defaults to on. An unrecognized argument, for example "no", also leaves it
			// on; "Off" or "0" turn it off.
			bool state = true;
			if (arguments.Length == 1)
			{
				switch (arguments[0].ToString().ToUpper(System.Globalization.CultureInfo.InvariantCulture))
				{
					case "TRUE":
					case "ON":
					case "1":
						state = true;
						break;

					case "FALSE":
					case "OFF":
					case "0":
						state = false;
						break;
				}
			}

			try
			{
				CrossLogCommands.SetLogOption(state);
			}
			catch (KRCException e)
			{
				krcModel.Messages.Add(e.MessageData);
			}
		}

		/// <summary>
		/// hmi command - change online optimization options,
		/// depends, if vector optimization is installed
		/// </summary>
		/// <param name="arguments">Nothing</param>
		private void ChangeOnlineOpt(object[] arguments)
		{
			// Delegates to the INLINEFORM module procedure 3100 with an empty parameter string.
			krcModel.Commands.Invoke(new ModulProcIdentifyer("INLINEFORM", 3100, string.Empty));
		}

        // External Dialog support ***************************************************

        private void ApplyActDisplay(object[] arguments)
        {
            // All external dialog commands act on the display that is current when the command
            // arrives; with no current display they do nothing.
            BelneVel.PlugIn.IPlugInDisplay display = windowLayout.CurrentDisplay;
            if (display != null)
            {
                display.Apply();
            }
        }

        private void CloseAndCancelActDisplay(object[] arguments)
        {
            BelneVel.PlugIn.IPlugInDisplay display = windowLayout.CurrentDisplay;
            if (display != null)
            {
                display.Cancel();
            }
        }


        private void CloseAndAcceptActDisplay(object[] arguments)
        {
            BelneVel.PlugIn.IPlugInDisplay display = windowLayout.CurrentDisplay;
            if (display != null)
            {
                display.Accept();
            }
        }

        private void RequestHelp(object[] arguments)
        {
            BelneVel.PlugIn.IPlugInDisplay display = windowLayout.CurrentDisplay;
            // The display must also implement IPlugIn, or the cast throws.
            if (display != null)
            {
                ((BelneVel.PlugIn.IPlugIn)display).ShowHelp();
            }
        }

        private void ShowCongiguration(object[] arguments)
        {
            // Same pattern as RequestHelp: the current display is cast to IPlugIn and asked for
            // its configuration view.
            BelneVel.PlugIn.IPlugInDisplay display = windowLayout.CurrentDisplay;
            if (display != null)
            {
                ((BelneVel.PlugIn.IPlugIn)display).ShowConfiguration();
            }
        }
		#endregion HMI Command Methods
 
	}
}
