/*
 * Routes commands from the menu bar and the soft-key bar to listeners, command maps and plug-ins,
 * and keeps all four key bars in step with the model. A key press on either bar becomes a command
 * identifier passed to Invoke. Invoke hands off through SyncronizeCallback when the window
 * layouter reports InvokeRequired. SyncInvoke then offers the command to CommandCalling
 * subscribers, then to a command map looked up by upper-case module name, then to the plug-in
 * loader, and finally raises CommandCalled. Enable and check state lives in one CommandsState
 * whose events the constructor wires to both bars. Once a parent model is set, language, user-text
 * and user-mode changes are forwarded to the bars.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections;
using Microsoft.Win32;

using BelneVel.Loader;
using BelneVel.AxControls;
using BelneVel.WindowLayout;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Commands;
using BelneVel.KRCModel.Language;
using BelneVel.KCPKeyHandling;

namespace BelneVel.HMI
{
	internal class CommandsImpl : BelneVel.KRCModel.ModelElementImpl, BelneVel.KRCModel.Commands.ICommands
	{
		// components
		private IKeyBar softKeyBar;
		private IKeyBar menuBar;
		RightStatusKeyBar rightStatusKeyBar;
		LeftStatusKeyBar leftStatusKeyBar;
		
		private IPlugInLoader pluginLoader;
		/// <summary>
		/// Looked up from the parent's services on first use and then cached; while there is no
		/// parent or no such service it stays null and is looked up again on each access.
		/// </summary>
		IPlugInLoader PluginLoader
		{
			get
			{
				if(pluginLoader == null && Parent != null)
				{
					pluginLoader = (IPlugInLoader)Parent.GetService(typeof(IPlugInLoader));
				}
				return pluginLoader;
			}
		}

		private IWindowLayouter windowLayouter;
		/// <summary>
		/// Same lazy lookup as PluginLoader. The layouter decides which display may change the
		/// soft-key bar and whether a command must be marshalled.
		/// </summary>
		private IWindowLayouter WindowLayouter 
		{
			get
			{
				if(windowLayouter == null && Parent != null)
				{
					windowLayouter = (IWindowLayouter)Parent.GetService(typeof(IWindowLayouter));
				}
				return windowLayouter;
			}
		}

		/// <summary>
		/// Only the menu and soft-key bars get soft-key and auto-init handlers, and only they
		/// subscribe to commandStates, so one EnableCommand call updates both bars. The two status
		/// bars are just stored.
		/// </summary>
		internal CommandsImpl(IKeyBar menuBar, IKeyBar softKeyBar, LeftStatusKeyBar leftStatusKeyBar, RightStatusKeyBar rightStatusKeyBar)
		{
			this.menuBar = menuBar;
			this.softKeyBar = softKeyBar;
			this.leftStatusKeyBar = leftStatusKeyBar;
			this.rightStatusKeyBar = rightStatusKeyBar;
			// Keys are module names upper-cased with the invariant culture, so lookups are
			// case-insensitive.
			commandMapTable = new Hashtable();
			commandStates = new CommandsState();

			softKeyBar.SoftKey += new SoftKeyEventHandler(OnSoftkeyBarSoftKey);
			menuBar.SoftKey += new SoftKeyEventHandler(OnMenuBarSoftKey);
			foreach(IKeyBar bar in new IKeyBar[] {menuBar, softKeyBar})
			{
				bar.AutoInitializing += new AutoInitializingEventHandler(OnAutoInitializing);
				bar.AutoInitialized += new EventHandler(OnAutoInitialized);
				commandStates.EnableCommandEvent += new CommandsState.EnableCommandEventHandler(bar.EnableModulProc);
				commandStates.CheckCommandEvent += new CommandsState.CheckCommandEventHandler(bar.CheckModulProc);
				commandStates.EnableButtonEvent += new CommandsState.EnableButtonEventHandler(bar.EnableButton);
				commandStates.EnablePlugInEvent += new CommandsState.EnablePlugInEventHandler(bar.EnableModulAll);
			}
		}

		/// <summary>
		/// True toggles the jogging override step range; false toggles the program override step
		/// range.
		/// </summary>
		internal void ToggleOVStep(bool ovJog)
		{
			if(ovJog) rightStatusKeyBar.overrideJoggingStatKey.ToggleRange();
			else rightStatusKeyBar.overrideProgramStatKey.ToggleRange();
		}

		internal void ReconfigExtAxis()
		{
			rightStatusKeyBar.externalAxisStatkey.ReconfigExtAxis();
		}
	
		/// <summary>
		/// A missing file is only reported as info. Each name is still assigned, and both bars are
		/// re-initialised, menu bar first.
		/// </summary>
		internal void ReinitCommandBars(string menuKeyIni, string menuKeyUserIni, string softKeyIni, string softKeyUserIni)
		{
			menuBar.IniFileName = menuKeyIni;
			if(!File.Exists(menuKeyIni)) MessageHelper.SendInfo(Messages.ConfigFileNotFound,menuKeyIni);

			menuBar.IniUserFileName = menuKeyUserIni;
			if(!File.Exists(menuKeyUserIni)) MessageHelper.SendInfo(Messages.ConfigFileNotFound,menuKeyUserIni);
			softKeyBar.IniFileName = softKeyIni;
			if(!File.Exists(softKeyIni)) MessageHelper.SendInfo(Messages.ConfigFileNotFound,softKeyIni);
			
			softKeyBar.IniUserFileName = softKeyUserIni;
			if(!File.Exists(softKeyUserIni)) MessageHelper.SendInfo(Messages.ConfigFileNotFound,softKeyUserIni);
		
			menuBar.Init();
			softKeyBar.Init();
		}

		void OnAutoInitializing(object sender, AutoInitializingEventArgs ea)
		{
			ea.Ok = true;
		}

		/// <summary>
		/// Runs after a bar has reloaded. It reapplies the command states, then shows again the
		/// menu bar or soft-key bar last chosen, so the reload does not lose the current selection.
		/// </summary>
		void OnAutoInitialized(object sender, EventArgs ea)
		{
			commandStates.AdjustState();

			if(sender == menuBar && currentMUB != null)
				menuBar.SetSoftKeyBar(currentMUB.Module, currentMUB.Name);
			else if(sender == softKeyBar && currentSKB != null)
				SetSoftKeyBarInternal(currentSKB);
		}

		protected override void Dispose( bool disposing )
		{
			if(disposed) return;

			if( disposing )
			{
				// The handlers removed here were added in OnParentChanged, which runs only once a
				// parent exists.
				if(Parent != null)
				{
					((IKRCModel)Parent).Language.LanguageChanged -= new LanguageChangedEventHandler(OnLanguageChanged);
					((IKRCModel)Parent).UserText.ConfigChanged -= new ConfigChangedEventHandler(OnUserTextConfigChanged);
					((IKRCModel)Parent).UserModeChanged -= new EventHandler(OnUserModeChanged);
				}
				softKeyBar = null;
				menuBar = null;
				rightStatusKeyBar = null;
				leftStatusKeyBar = null;
			}
			base.Dispose(disposing);
		}


		protected override void OnParentChanged(EventArgs e)
		{
			// Parent must be an IKRCModel or the cast throws. The static krcModel is what
			// SyncInvoke later uses to post KRCException messages.
			MessageHelper.krcModel = (IKRCModel)Parent;
			((IKRCModel)Parent).Language.LanguageChanged += new LanguageChangedEventHandler(OnLanguageChanged);
			((IKRCModel)Parent).UserText.ConfigChanged +=new ConfigChangedEventHandler(OnUserTextConfigChanged);
			((IKRCModel)Parent).UserModeChanged +=new EventHandler(OnUserModeChanged);
			// Pushes the current user mode at once instead of waiting for the first change.
			OnUserModeChanged(Parent,EventArgs.Empty);
		}

		private void OnLanguageChanged(object sender, LanguageChangedEventArgs e)
		{
			softKeyBar.NewLanguage();
			menuBar.NewLanguage();
			rightStatusKeyBar.NewLanguage();
			leftStatusKeyBar.NewLanguage();
		}
		private void OnUserModeChanged(object sender, EventArgs ea)
		{
			// The sender must be the IKRCModel; OnParentChanged passes Parent directly.
			short userMode = ((IKRCModel)sender).UserMode;
			softKeyBar.UserMode = userMode;
			menuBar.UserMode = userMode;
			rightStatusKeyBar.UserMode = userMode;
			leftStatusKeyBar.UserMode = userMode;
		}

		private void OnUserTextConfigChanged(object sender, EventArgs e)
		{
			rightStatusKeyBar.NewConDB();
			leftStatusKeyBar.NewConDB();
		}

		void ICommands.SetParamKeyBar(object sender, ParamKeyBarEventArgs e)
		{
			rightStatusKeyBar.SetParamKeyBar(sender,e);
		}

		/// <summary>
		/// State requests are not sent to the bars directly; commandStates raises the events that
		/// the constructor hooked to both bars.
		/// </summary>
		void ICommands.EnableModulProc(object sender, EnableModulProcEventArgs ea)
		{
			commandStates.EnableCommand(ea);
		}

		void ICommands.EnableButton(object sender, EnableButtonEventArgs ea)
		{
			commandStates.EnableButton(ea);
		}

		void ICommands.EnableModulProcAll(object sender, EnableModulProcEventArgs ea)
		{
			commandStates.EnableModulAll(ea);
		}

		void ICommands.CheckModulProc(object sender, CheckModulProcEventArgs ea)
		{
			commandStates.CheckCommand(ea);
		}


		/// <summary>
		/// Holds the Clone of the last accepted soft-key bar; OnAutoInitialized reapplies it after
		/// a reload.
		/// </summary>
		private SoftKeyBar currentSKB;
		void ICommands.SetSoftKeyBar(object sender, SoftKeyBarEventArgs ea)		
		{
			// A sender that is not a Control gives null here, so the display check below rejects
			// it unless CurrentDisplay is also null.
			Control control = sender as Control;

			// Changing is raised before any checks, so listeners see unchanged and rejected
			// requests too; Changed follows only when the bar is really applied.
			RaiseSoftKeyBarChanging(ea);

			if(currentSKB != null && currentSKB.Equals(ea.SoftKeyBar))
			{
				// no change
			}
			else if(WindowLayouter != null && WindowLayouter.CurrentDisplay != control)
			{
				// When a layouter exists, only its current display may switch the soft-key bar,
				// and requests from other controls are dropped with a trace. Without a layouter
				// any sender is accepted.
				if(TraceSwitches.General.TraceInfo)
				{
					Trace.WriteLine("SetSoftKeyBar: Only the current display can change the SoftKeyBar. " + ea.SoftKeyBar.Module + ", " + ea.SoftKeyBar.Name);
				}
			}
			else
			{
				if(TraceSwitches.General.TraceInfo) Trace.WriteLine("SetSoftKeyBar: " + ea.SoftKeyBar.Module + ", " + ea.SoftKeyBar.Name);
				currentSKB = (SoftKeyBar)ea.SoftKeyBar.Clone();
				SetSoftKeyBarInternal(currentSKB);
				RaiseSoftKeyBarChanged(ea);
			}
		}

		/// <summary>
		/// A dynamic bar is first cleared with an empty module and name, then filled button by
		/// button. Array index i maps to button i + 1, so Buttons[0] becomes button 1, and a null
		/// entry leaves its slot empty.
		/// </summary>
		private void SetSoftKeyBarInternal(SoftKeyBar skb)
		{
			if(skb.IsDynamic)
			{
				softKeyBar.SetSoftKeyBar("","");

				for(short i =0;i<skb.Buttons.Length;i++)
				{
					if(null == skb.Buttons[i]) continue;
					softKeyBar.SetSoftKeyBtn((short)(i + 1), skb.Buttons[i].ButtonText, ((CommandIdentifyer)skb.Buttons[i].Command).PlugInName, skb.Buttons[i].Command.ProcID, skb.Buttons[i].Command.ParamList, skb.Buttons[i].UserMode);
				}
			}
			else
			{
				// Starting at -1 makes an empty name count as a failure. Any nonzero result from
				// SetSoftKeyBar falls back to the STANDARD/SKLCLOSE bar; for example, Name ""
				// keeps err at -1 and loads the fallback.
				short err = -1;

				if(skb.Name != "")
				{
					err = softKeyBar.SetSoftKeyBar(skb.Module,skb.Name);
				}

				if(err != 0)
				{
					err = softKeyBar.SetSoftKeyBar("STANDARD","SKLCLOSE");

					if(TraceSwitches.General.TraceInfo)
					{
						Trace.WriteLine("SetSoftKeyBar: SoftKeyBar Invalid " + skb.Module + ", " + skb.Name);
					}
				}
			}
		}
		
		private MenuBarIdentifyer currentMUB;
		/// <summary>
		/// Unlike SetSoftKeyBar, this has no equality or display check and always applies. The
		/// identifier is stored as given, without a clone.
		/// </summary>
		void ICommands.SetMenuBar(object sender, MenuBarEventArgs e)		
		{
			RaiseMenuKeyBarChanging(e);
			currentMUB = e.MenuBar;
			menuBar.SetSoftKeyBar(e.ModuleName,e.Name);

			RaiseMenuKeyBarChanged(e);
		}

		void ICommands.ClosePopUpMenus()
		{
			menuBar.ClosePopUpMenu();
			softKeyBar.ClosePopUpMenu();
		}

		/// <summary>
		/// Returns whether a map exists for the plug-in name, not whether it handled the command;
		/// Handled receives the map's own Invoke result.
		/// </summary>
		private bool CommandMapInvoke(CommandCallingEventArgs callingArgs)
		{
			bool found = false;

			CommandMap cmdMap = (CommandMap)commandMapTable[callingArgs.Command.PlugInName.ToUpper(System.Globalization.CultureInfo.InvariantCulture)];
			
			if(cmdMap != null)
			{
				found = true;
				callingArgs.Handled = cmdMap.Invoke(callingArgs.Command);
			}

			return found;
		}


		/// <summary>
		/// One CommandCallingEventArgs carries the Handled flag through every stage. Dispatch runs
		/// inline when no marshalling is needed or no layouter exists.
		/// </summary>
		void ICommands.Invoke(CommandIdentifyer command)			
		{
			ISynchronizeInvoke si = WindowLayouter as ISynchronizeInvoke;
			CommandCallingEventArgs callingArgs = new CommandCallingEventArgs(command);

			if(si != null && si.InvokeRequired)
			{
				SyncronizeCallback.Invoke(this,new CommandCallingEventHandler(SyncInvoke),callingArgs);
			}
			else
			{
				SyncInvoke(this, callingArgs);

			}
			
		}

		/// <summary>
		/// Counts nested SyncInvoke calls, for example a handler that invokes another command. With
		/// outer 1 and nested 2, the nested finally leaves 1 and the bars stay disabled; only the
		/// outer call brings it to 0 and re-enables them.
		/// </summary>
		int reEntered = 0;
		void SyncInvoke(object sender, CommandCallingEventArgs callingArgs)
		{
			reEntered++;

			((Control)menuBar).Enabled = false;
			((Control)softKeyBar).Enabled = false;
			rightStatusKeyBar.Enabled = false;

			try
			{
				// Let the controls and plugins subscribe this event to take some reaction.

				if(this.commandCallingEvent != null)
				{
					this.commandCallingEvent(this, callingArgs);
				}

				// A CommandCalling subscriber that sets Handled skips both the command map and the
				// plug-in loader.
				if(!callingArgs.Handled)
				{
					// Do PlugIn's command map
					try
					{
						if(!CommandMapInvoke(callingArgs))
						{
							// use the plug-in's own command handling
							PlugInModulProc(callingArgs);
						}
					}
					catch(KRCException krcException)
					{
						// KRC exceptions carry ready message data for the model's message list.
						// Any other exception becomes a CommandFailed info built from the command
						// key and message, e.g. "KEY (message - inner message)".
						MessageHelper.krcModel.Messages.Add(krcException.MessageData);
					}
					catch(Exception exception)
					{
						string mess;
						if(exception.InnerException != null)
							mess = string.Format("{0} ({1} - {2})", callingArgs.Command.Key.ToString(), exception.Message, exception.InnerException.Message);
						else
							mess = string.Format("{0} ({1})", callingArgs.Command.Key.ToString(), exception.Message);

						MessageHelper.SendInfo(Messages.CommandFailed, callingArgs.Command.PlugInName, mess);
						if(TraceSwitches.General.TraceError) Trace.WriteLine("CommandsImpl ICommands.Invoke", mess);
					}
				}

				// Let the controls and plugins subscribe this event to take some reaction.
				if(this.commandCalledEvent != null)
				{
					// Raised even when nobody handled the command and after a failure caught
					// above, with the final Handled value.
					this.commandCalledEvent(this, new CommandCalledEventArgs(callingArgs.Command, callingArgs.Handled));
				}
			}
			catch(Exception e)
			{
				// Reached by exceptions from CommandCalling or CommandCalled subscribers; they are
				// only traced, and finally still restores the bars.
				if(TraceSwitches.General.TraceError) Trace.Fail("CommandsImpl ICommands.Invoke", e.Message);
			}
			finally
			{
				reEntered--;

				if(reEntered <= 0)
				{
					((Control)menuBar).Enabled = true;
					((Control)softKeyBar).Enabled = true;
					rightStatusKeyBar.Enabled = true;
				}
			}

		}

		/// <summary>
		/// These events are exposed only through the explicit ICommands members, so only this class
		/// raises them.
		/// </summary>
		private event CommandCallingEventHandler commandCallingEvent;
		event CommandCallingEventHandler ICommands.CommandCalling 
		{
			add 
			{ 
				commandCallingEvent += value;
			}
			remove 
			{ 
				commandCallingEvent -= value;
			}
		}


		private event CommandCalledEventHandler commandCalledEvent;
		event CommandCalledEventHandler ICommands.CommandCalled 
		{
			add 
			{
				commandCalledEvent += value;
			}
			remove
			{ 
				commandCalledEvent -= value;
			}
		}

		private event MenuKeyBarChangedEventHandler menuKeyBarChangedEvent;
		event MenuKeyBarChangedEventHandler ICommands.MenuKeyBarChanged 
		{
			add 
			{
				menuKeyBarChangedEvent += value;
			}
			remove
			{ 
				menuKeyBarChangedEvent -= value;
			}
		}
		private void RaiseMenuKeyBarChanged(MenuBarEventArgs ea)
		{
			if(menuKeyBarChangedEvent != null)
			{
				menuKeyBarChangedEvent(this, ea);
			}
		}

		private event MenuKeyBarChangedEventHandler menuKeyBarChangingEvent;
		event MenuKeyBarChangedEventHandler ICommands.MenuKeyBarChanging 
		{
			add 
			{
				menuKeyBarChangingEvent += value;
			}
			remove
			{ 
				menuKeyBarChangingEvent -= value;
			}
		}
		private void RaiseMenuKeyBarChanging(MenuBarEventArgs ea)
		{
			if(menuKeyBarChangingEvent != null)
			{
				menuKeyBarChangingEvent(this, ea);
			}
		}

		private event SoftKeyBarChangedEventHandler softKeyBarChangedEvent;
		event SoftKeyBarChangedEventHandler ICommands.SoftKeyBarChanged 
		{
			add 
			{
				softKeyBarChangedEvent += value;
			}
			remove
			{ 
				softKeyBarChangedEvent -= value;
			}
		}
		private void RaiseSoftKeyBarChanged(SoftKeyBarEventArgs ea)
		{
			if(softKeyBarChangedEvent != null)
			{
				softKeyBarChangedEvent(this, ea);
			}
		}

		private event SoftKeyBarChangedEventHandler softKeyBarChangingEvent;
		event SoftKeyBarChangedEventHandler ICommands.SoftKeyBarChanging 
		{
			add 
			{
				softKeyBarChangingEvent += value;
			}
			remove
			{ 
				softKeyBarChangingEvent -= value;
			}
		}
		private void RaiseSoftKeyBarChanging(SoftKeyBarEventArgs ea)
		{
			if(softKeyBarChangingEvent != null)
			{
				softKeyBarChangingEvent(this, ea);
			}
		}

		/* 
		 * Softkeybar an Pluginmanager gekoppelt
		 */
		private void OnSoftkeyBarSoftKey(object sender, SoftKeyEventArgs ea)
		{
			// Focus moves to the current display first when the layouter does not hold it. The
			// menu bar handler below follows the same path.
			if(!((Control)WindowLayouter).ContainsFocus) ((Control)WindowLayouter.CurrentDisplay).Select();
			((ICommands)this).Invoke(new ModulProcIdentifyer(ea.Modul, ea.ProcID, ea.Parameter));
		}

		private void OnMenuBarSoftKey(object sender, SoftKeyEventArgs ea)
		{
			if(!((Control)WindowLayouter).ContainsFocus) ((Control)WindowLayouter.CurrentDisplay).Select();
			((ICommands)this).Invoke(new ModulProcIdentifyer(ea.Modul, ea.ProcID, ea.Parameter));
		}

		/// <summary>
		/// A name the loader does not know leaves Handled false. KRC-role plug-ins are loaded, then
		/// the map lookup is repeated, and InvokeCommand runs only if still no map is found. Other
		/// roles use a loaded instance if there is one; otherwise ShowPlugIn receives the command.
		/// </summary>
		private void PlugInModulProc(CommandCallingEventArgs callingArgs)
		{
			if(PluginLoader != null)
			{
				PlugInData d = PluginLoader[callingArgs.Command.PlugInName];
				if(d != null)
				{
					if(d.Role == PlugIn.PlugInRole.KRC)
					{
						PluginLoader.Load(d);
						if(!CommandMapInvoke(callingArgs))
						{
							d.PlugIn.InvokeCommand(callingArgs.Command);
						}
					}
					else
					{
						if(d.PlugIn != null)
						{
							d.PlugIn.InvokeCommand(callingArgs.Command);
						}
						else
						{
							PluginLoader.ShowPlugIn(d, callingArgs.Command);
						}
					}
					// Set for any known plug-in, whatever the plug-in itself did with the command.
					callingArgs.Handled = true;

					// add to CommandMap list, if it becomes available
					if(d.PlugIn.Commands != null && commandMapTable[d.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture)] == null)
					{
						commandMapTable.Add(d.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture), d.PlugIn.Commands);
					}
				}
			}
		}

		void ICommands.AddCommandMap(string moduleName, CommandMap cmdMap)
		{
			// Hashtable.Add throws when a map already exists for the same name in any letter case;
			// AddCommand instead merges into an existing map or creates one.
			commandMapTable.Add(moduleName.ToUpper(System.Globalization.CultureInfo.InvariantCulture), cmdMap);
		}

		void ICommands.AddCommand(string moduleName, CommandItem cmd)
		{
			CommandMap cmdMap = (CommandMap)commandMapTable[moduleName.ToUpper(System.Globalization.CultureInfo.InvariantCulture)];
			if(cmdMap == null)
			{
				cmdMap  = new CommandMap();
				commandMapTable[moduleName.ToUpper(System.Globalization.CultureInfo.InvariantCulture)] = cmdMap;
			}
			cmdMap.Add(cmd);
		}

		/* commands for compatibility to kcp import
		 */

		object BelneVel.KRCModel.Commands.ICommands.UserKeyBar
		{
			// Returns null once the left status bar is gone, for example after Dispose.
			get
			{
				if(leftStatusKeyBar != null)
				{
					return leftStatusKeyBar.UserStatKeyBar;
				}
				return null;
			}
		}

		private Hashtable commandMapTable;
		private CommandsState commandStates;
    }
}
