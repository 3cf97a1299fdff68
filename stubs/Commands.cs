/*
 * Stand-in for the kernel model's command layer (BelneVel.KRCModel.Commands): the ICommands
 * dispatcher interface that the HMI implements, command identifiers, command maps, soft key and
 * menu bar descriptions, the parameter key bar of a plug-in and the event arguments between them.
 */
using System;
using System.Collections;

namespace BelneVel.KRCModel.Commands
{
	public interface ICommands
	{
		void SetParamKeyBar(object sender, ParamKeyBarEventArgs e);
		void EnableModulProc(object sender, EnableModulProcEventArgs ea);
		void EnableButton(object sender, EnableButtonEventArgs ea);
		void EnableModulProcAll(object sender, EnableModulProcEventArgs ea);
		void CheckModulProc(object sender, CheckModulProcEventArgs ea);
		void SetSoftKeyBar(object sender, SoftKeyBarEventArgs ea);
		void SetMenuBar(object sender, MenuBarEventArgs e);
		void ClosePopUpMenus();
		void Invoke(CommandIdentifyer command);
		void AddCommandMap(string moduleName, CommandMap cmdMap);
		void AddCommand(string moduleName, CommandItem cmd);
		object UserKeyBar { get; }
		event CommandCallingEventHandler CommandCalling;
		event CommandCalledEventHandler CommandCalled;
		event MenuKeyBarChangedEventHandler MenuKeyBarChanged;
		event MenuKeyBarChangedEventHandler MenuKeyBarChanging;
		event SoftKeyBarChangedEventHandler SoftKeyBarChanged;
		event SoftKeyBarChangedEventHandler SoftKeyBarChanging;
	}

	/// <summary>A module procedure with its comma-separated parameter text.</summary>
	public class CommandIdentifyer
	{
		public CommandIdentifyer(string plugInName, short procID, string paramList)
		{
			PlugInName = plugInName; ProcID = procID; ParamList = paramList;
		}

		public readonly string PlugInName;
		public readonly short ProcID;
		public readonly string ParamList;

		public string Key { get { return PlugInName + "#" + ProcID; } }
	}

	public class ModulProcIdentifyer : CommandIdentifyer
	{
		public ModulProcIdentifyer(string modul, short procID) : base(modul, procID, string.Empty) { }
		public ModulProcIdentifyer(string modul, short procID, string paramList) : base(modul, procID, paramList) { }
	}

	public class CommandItem
	{
		public delegate void CommandDelegate(object[] arguments);

		public CommandItem(short procID, CommandDelegate command)
		{
			ProcID = procID; Command = command;
		}

		public readonly short ProcID;
		public readonly CommandDelegate Command;
	}

	/// <summary>Runs the item of a command's ProcID with the command's parameters as arguments.</summary>
	public class CommandMap
	{
		private Hashtable items = new Hashtable();

		public void Add(CommandItem item)
		{
			items[item.ProcID] = item;
		}

		public void AddRange(CommandItem[] items)
		{
			foreach (CommandItem item in items) Add(item);
		}

		public bool Invoke(CommandIdentifyer command)
		{
			CommandItem item = (CommandItem)items[command.ProcID];
			if (item == null) return false;
			string paramList = command.ParamList == null ? "" : command.ParamList;
			item.Command(paramList.Length == 0 ? new object[0] : paramList.Split(','));
			return true;
		}
	}

	public delegate void CommandCallingEventHandler(object sender, CommandCallingEventArgs ea);
	public delegate void CommandCalledEventHandler(object sender, CommandCalledEventArgs ea);
	public delegate void MenuKeyBarChangedEventHandler(object sender, MenuBarEventArgs ea);
	public delegate void SoftKeyBarChangedEventHandler(object sender, SoftKeyBarEventArgs ea);

	public class CommandCallingEventArgs : EventArgs
	{
		public CommandCallingEventArgs(CommandIdentifyer command) { Command = command; }
		public readonly CommandIdentifyer Command;
		public bool Handled;
	}

	public class CommandCalledEventArgs : EventArgs
	{
		public CommandCalledEventArgs(CommandIdentifyer command, bool handled) { Command = command; Handled = handled; }
		public readonly CommandIdentifyer Command;
		public readonly bool Handled;
	}

	public class SoftKeyButton
	{
		public SoftKeyButton(string buttonText, CommandIdentifyer command, short userMode)
		{
			ButtonText = buttonText; Command = command; UserMode = userMode;
		}

		public readonly string ButtonText;
		public readonly CommandIdentifyer Command;
		public readonly short UserMode;
	}

	/// <summary>A soft key bar of the ini files by module and name, or a dynamic one of buttons.</summary>
	public class SoftKeyBar : ICloneable
	{
		public SoftKeyBar(string module, string name) { Module = module; Name = name; }
		public SoftKeyBar(SoftKeyButton[] buttons) : this("", "") { Buttons = buttons; }

		public readonly string Module, Name;
		public readonly SoftKeyButton[] Buttons;
		public bool IsDynamic { get { return Buttons != null; } }

		public object Clone()
		{
			return IsDynamic ? new SoftKeyBar((SoftKeyButton[])Buttons.Clone()) : new SoftKeyBar(Module, Name);
		}

		public override bool Equals(object obj)
		{
			SoftKeyBar other = obj as SoftKeyBar;
			if (other == null || other.Module != Module || other.Name != Name || other.IsDynamic != IsDynamic) return false;
			return !IsDynamic || ((IStructuralEquatable)Buttons).Equals(other.Buttons, StructuralComparisons.StructuralEqualityComparer);
		}

		public override int GetHashCode()
		{
			return (Module + " " + Name).GetHashCode();
		}
	}

	public class SoftKeyBarEventArgs : EventArgs
	{
		public SoftKeyBarEventArgs(SoftKeyBar softKeyBar) { SoftKeyBar = softKeyBar; }
		public readonly SoftKeyBar SoftKeyBar;
	}

	public class MenuBarIdentifyer
	{
		public MenuBarIdentifyer(string module, string name) { Module = module; Name = name; }
		public readonly string Module, Name;
	}

	public class MenuBarEventArgs : EventArgs
	{
		public MenuBarEventArgs(MenuBarIdentifyer menuBar) { MenuBar = menuBar; }
		public readonly MenuBarIdentifyer MenuBar;
		public string ModuleName { get { return MenuBar.Module; } }
		public string Name { get { return MenuBar.Name; } }
	}

	public class EnableModulProcEventArgs : EventArgs
	{
		public EnableModulProcEventArgs(string moduleName, short procID, bool enable) { ModuleName = moduleName; ProcID = procID; Enable = enable; }
		public readonly string ModuleName;
		public readonly short ProcID;
		public readonly bool Enable;
	}

	public class CheckModulProcEventArgs : EventArgs
	{
		public CheckModulProcEventArgs(string moduleName, short procID, bool check) { ModuleName = moduleName; ProcID = procID; Check = check; }
		public readonly string ModuleName;
		public readonly short ProcID;
		public readonly bool Check;
	}

	public class EnableButtonEventArgs : EventArgs
	{
		public EnableButtonEventArgs(string buttonName, bool enable) { ButtonName = buttonName; Enable = enable; }
		public readonly string ButtonName;
		public readonly bool Enable;
	}

	public delegate void IncrementEventHandler(object sender, IncrementEventArgs ea);
	public delegate void StateKeyEventHandler(object sender, StateKeyEventArgs ea);

	public class IncrementEventArgs : EventArgs
	{
		public IncrementEventArgs(int increment) { Increment = increment; }
		public readonly int Increment;
	}

	public class StateKeyEventArgs : EventArgs
	{
		public StateKeyEventArgs(bool isPlusKey) { IsPlusKey = isPlusKey; }
		public readonly bool IsPlusKey;
	}

	/// <summary>One of the five parameter keys that a plug-in offers.</summary>
	public class ParamKeyButton
	{
		private bool enabled;
		private string text = "", value = "";

		public ParamKeyButton(int index) { Index = index; }

		public readonly int Index;

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; if (EnabledChanged != null) EnabledChanged(this, EventArgs.Empty); }
		}

		public string Text
		{
			get { return text; }
			set { text = value; if (TextChanged != null) TextChanged(this, EventArgs.Empty); }
		}

		public string Value
		{
			get { return value; }
			set { this.value = value; if (ValueChanged != null) ValueChanged(this, EventArgs.Empty); }
		}

		public event EventHandler EnabledChanged, TextChanged, ValueChanged;
		public event IncrementEventHandler IncParam;
		public event StateKeyEventHandler KeyClick, KeyUp, KeyDown;

		public void RaiseIncParam(IncrementEventArgs ea) { if (IncParam != null) IncParam(this, ea); }
		public void RaiseKeyClick(StateKeyEventArgs ea) { if (KeyClick != null) KeyClick(this, ea); }
		public void RaiseKeyUp(StateKeyEventArgs ea) { if (KeyUp != null) KeyUp(this, ea); }
		public void RaiseKeyDown(StateKeyEventArgs ea) { if (KeyDown != null) KeyDown(this, ea); }
	}

	public class ParamKeyBar
	{
		private ParamKeyButton[] buttons = new ParamKeyButton[5];

		public ParamKeyButton this[int index]
		{
			get { return buttons[index]; }
			set { buttons[index] = value; }
		}
	}

	public class ParamKeyBarEventArgs : EventArgs
	{
		public ParamKeyBarEventArgs(ParamKeyBar paramKeyBar) { ParamKeyBar = paramKeyBar; }
		public readonly ParamKeyBar ParamKeyBar;
	}
}
