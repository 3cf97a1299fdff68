/*
 * Stand-ins for the maker's ActiveX key controls: the menu and soft key bar (IKeyBar, read from
 * the key ini files), the status keys of the left and right status key bars, the parameter keys,
 * the user key bar and the pendant's contrast and brightness keys. They are plain buttons: a key
 * press or a click steps their state and raises StateChanged.
 *
 * Ini format: "[MODULE NAME]" starts a bar; each line "ButtonName=Text|Module|ProcID|Params|UserMode".
 * A section of the user file replaces the one of the same name. An entry whose Params name another
 * section opens that section as a popup menu.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BelneVel.AxControls;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Commands;

namespace BelneVel.AxControls
{
	public delegate void SoftKeyEventHandler(object sender, SoftKeyEventArgs ea);
	public delegate void AutoInitializingEventHandler(object sender, AutoInitializingEventArgs ea);
	public delegate void StateChangedEventHandler(object sender, StateChangedEventArgs ea);
	public delegate void IncStateChangedEventHandler(object sender, IncStateChangedEventArgs ea);

	public class SoftKeyEventArgs : EventArgs
	{
		public SoftKeyEventArgs(string modul, short procID, string parameter) { Modul = modul; ProcID = procID; Parameter = parameter; }
		public readonly string Modul, Parameter;
		public readonly short ProcID;
	}

	public class AutoInitializingEventArgs : EventArgs
	{
		public bool Ok;
	}

	public class StateChangedEventArgs : EventArgs
	{
		public StateChangedEventArgs(short state) { State = state; }
		public readonly short State;
	}

	public class IncStateChangedEventArgs : EventArgs
	{
		public IncStateChangedEventArgs(short state) { State = state; }
		public readonly short State;
	}

	public enum MoveKeyModes
	{
		JOGGING_NOKEYS, JOGGING_EMPTYKEYS, JOGGING_MOVEKEYS, MOVING, PARAMKEYS, MULTIAXIS,
		MULTIAXIS_TRANSCUBE, JOGGING_PARAMKEYS, ROBEXPERT_MOTION
	}

	public interface IKeyBar
	{
		string IniFileName { get; set; }
		string IniUserFileName { get; set; }
		short UserMode { set; }
		void Init();
		short SetSoftKeyBar(string module, string name);
		void SetSoftKeyBtn(short index, string text, string module, short procID, string paramList, short userMode);
		void ClosePopUpMenu();
		void NewLanguage();
		void EnableModulProc(string modul, short procID, bool enable);
		void CheckModulProc(string modul, short procID, bool check);
		void EnableButton(string button, bool enable);
		void EnableModulAll(string modul, bool enable);
		event SoftKeyEventHandler SoftKey;
		event AutoInitializingEventHandler AutoInitializing;
		event EventHandler AutoInitialized;
	}

	public class KeyEntry
	{
		public string Name, Text, Module = "", Param = "";
		public short ProcID, UserMode;
		public bool Enabled = true, Checked;
	}

	/// <summary>A menu or soft key bar: one row of keys, popups as drop-down menus.</summary>
	public class KeyBar : FlowLayoutPanel, IKeyBar
	{
		public Hashtable Bars = new Hashtable();
		public ArrayList Current = new ArrayList();
		private ContextMenuStrip popup = new ContextMenuStrip();
		private short userMode;

		public KeyBar()
		{
			AutoSize = true;
		}

		public string IniFileName { get; set; }
		public string IniUserFileName { get; set; }
		public event SoftKeyEventHandler SoftKey;
		public event AutoInitializingEventHandler AutoInitializing;
		public event EventHandler AutoInitialized;

		public short UserMode
		{
			set { userMode = value; ShowKeys(); }
		}

		public void Init()
		{
			AutoInitializingEventArgs ea = new AutoInitializingEventArgs();
			if (AutoInitializing != null) AutoInitializing(this, ea);
			if (!ea.Ok) return;
			Bars = new Hashtable();
			Read(IniFileName);
			Read(IniUserFileName);
			Current = new ArrayList();
			ShowKeys();
			if (AutoInitialized != null) AutoInitialized(this, EventArgs.Empty);
		}

		private void Read(string file)
		{
			if (!File.Exists(file)) return;
			ArrayList keys = null;
			foreach (string line in File.ReadAllLines(file))
			{
				string text = line.Trim();
				if (text.StartsWith("["))
					Bars[text.Trim('[', ']').ToUpper()] = keys = new ArrayList();
				else if (keys != null && text.IndexOf('=') > 0 && !text.StartsWith(";"))
				{
					string[] parts = (text.Substring(text.IndexOf('=') + 1) + "||||").Split('|');
					KeyEntry key = new KeyEntry();
					key.Name = text.Substring(0, text.IndexOf('='));
					key.Text = parts[0];
					key.Module = parts[1];
					key.ProcID = parts[2].Length > 0 ? short.Parse(parts[2]) : (short)0;
					key.Param = parts[3];
					key.UserMode = parts[4].Length > 0 ? short.Parse(parts[4]) : (short)0;
					keys.Add(key);
				}
			}
		}

		/// <summary>Shows the bar [MODULE NAME]; an unknown one leaves the bar empty and gives -1.</summary>
		public short SetSoftKeyBar(string module, string name)
		{
			ArrayList keys = (ArrayList)Bars[(module + " " + name).ToUpper()];
			Current = keys == null ? new ArrayList() : keys;
			ShowKeys();
			return (short)(keys == null ? -1 : 0);
		}

		public void SetSoftKeyBtn(short index, string text, string module, short procID, string paramList, short userMode)
		{
			while (Current.Count < index) Current.Add(null);
			KeyEntry key = new KeyEntry();
			key.Name = "SK" + index;
			key.Text = text;
			key.Module = module;
			key.ProcID = procID;
			key.Param = paramList;
			key.UserMode = userMode;
			Current[index - 1] = key;
			ShowKeys();
		}

		private void ShowKeys()
		{
			Controls.Clear();
			foreach (KeyEntry key in Current)
			{
				if (key == null || key.UserMode > userMode) continue;
				Button button = new Button();
				button.AutoSize = true;
				button.Name = key.Name;
				button.Text = key.Checked ? "* " + key.Text : key.Text;
				button.Enabled = key.Enabled;
				KeyEntry pressed = key;
				button.Click += delegate { Press(pressed, button); };
				Controls.Add(button);
			}
		}

		/// <summary>Raises SoftKey for the entry, or opens its popup.</summary>
		public void Press(KeyEntry key, Control at)
		{
			if (Bars.ContainsKey(key.Param.ToUpper()))
			{
				popup.Items.Clear();
				popup.Items.AddRange(MenuItems(key.Param));
				popup.Show(at, new Point(0, at.Height));
			}
			else if (SoftKey != null)
				SoftKey(this, new SoftKeyEventArgs(key.Module, key.ProcID, key.Param));
		}

		private ToolStripItem[] MenuItems(string section)
		{
			ArrayList items = new ArrayList();
			foreach (KeyEntry key in (ArrayList)Bars[section.ToUpper()])
			{
				if (key.UserMode > userMode) continue;
				ToolStripMenuItem item = new ToolStripMenuItem(key.Text);
				item.Name = key.Name;
				item.Enabled = key.Enabled;
				item.Checked = key.Checked;
				KeyEntry pressed = key;
				if (Bars.ContainsKey(key.Param.ToUpper()))
					item.DropDownItems.AddRange(MenuItems(key.Param));
				else
					item.Click += delegate { Press(pressed, this); };
				items.Add(item);
			}
			return (ToolStripItem[])items.ToArray(typeof(ToolStripItem));
		}

		public void ClosePopUpMenu()
		{
			popup.Close();
		}

		/// <summary>Reads the texts again.</summary>
		public void NewLanguage()
		{
			Init();
		}

		private delegate void KeyChange(KeyEntry key);

		private void ChangeKeys(string modul, string name, short procID, KeyChange change)
		{
			ArrayList all = new ArrayList(Bars.Values);
			all.Add(Current);
			foreach (ArrayList keys in all)
				foreach (KeyEntry key in keys)
					if (key != null && (name != null ? key.Name == name : string.Compare(key.Module, modul, true) == 0 && (procID < 0 || key.ProcID == procID)))
						change(key);
			ShowKeys();
		}

		public void EnableModulProc(string modul, short procID, bool enable)
		{
			ChangeKeys(modul, null, procID, delegate(KeyEntry key) { key.Enabled = enable; });
		}

		public void CheckModulProc(string modul, short procID, bool check)
		{
			ChangeKeys(modul, null, procID, delegate(KeyEntry key) { key.Checked = check; });
		}

		public void EnableButton(string button, bool enable)
		{
			ChangeKeys(null, button, -1, delegate(KeyEntry key) { key.Enabled = enable; });
		}

		public void EnableModulAll(string modul, bool enable)
		{
			ChangeKeys(modul, null, -1, delegate(KeyEntry key) { key.Enabled = enable; });
		}
	}

	public interface IStatusKey
	{
		event StateChangedEventHandler StateChanged;
		short State { get; set; }
		short UserMode { set; }
		bool Enabled { get; set; }
		void DoKeyDown(bool isPlusKey);
		void DoKeyUp(bool isPlusKey);
	}

	public interface IModeKey : IStatusKey
	{
		event IncStateChangedEventHandler IncStateChanged;
		short[] MoveKeyMappings { set; }
		short IncState { set; }
		bool UserKeys { get; set; }
		bool SafetySwitch { set; }
		bool MouseMove { set; }
	}

	public interface IOverrideKey : IStatusKey
	{
		void ToggleRange();
	}

	public interface IEAxisKey : IStatusKey
	{
		void ReconfigExtAxis();
		MoveKeyModes MoveKeyMode { set; }
		short[] MoveKeyMappings { get; }
		bool Cartesian { set; }
	}

	public interface IMoveKey : IStatusKey
	{
		short Axis { set; }
		bool Cartesian { set; }
		short KeyIndex { set; }
	}

	public interface IParameterKey
	{
		event IncrementEventHandler Increment;
		event StateKeyEventHandler KeyClick, KeyDown, KeyUp;
		bool Enabled { get; set; }
		string Text { get; set; }
		string Value { get; set; }
	}

	/// <summary>A status key with a number of states; a key press steps the state.</summary>
	public class StatKey : Button, IStatusKey, ISupportInitialize
	{
		private short state;
		private short states;
		private string label;

		public StatKey(string label, short states)
		{
			this.label = label;
			this.states = states;
			ShowState();
		}

		public event StateChangedEventHandler StateChanged;
		public short UserMode { get; set; }

		public short State
		{
			get { return state; }
			set { state = value; ShowState(); }
		}

		protected virtual short Step { get { return 1; } }

		public virtual void DoKeyDown(bool isPlusKey)
		{
			State = (short)((state + (isPlusKey ? Step : states - Step)) % states);
			if (StateChanged != null) StateChanged(this, new StateChangedEventArgs(state));
		}

		public virtual void DoKeyUp(bool isPlusKey)
		{
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			DoKeyDown(true);
			DoKeyUp(true);
		}

		protected virtual void ShowState()
		{
			Text = label + " " + state;
		}

		public void BeginInit() { }
		public void EndInit() { }
	}
}

namespace BelneVel.AxMoveStatKeyLib
{
	public class AxModeStatKey : StatKey, IModeKey
	{
		public AxModeStatKey() : base("Mode", (short)Enum.GetValues(typeof(MoveKeyModes)).Length) { }

		public event IncStateChangedEventHandler IncStateChanged;
		public short[] MoveKeyMappings { get; set; }
		public short IncState { get; set; }
		public bool UserKeys { get; set; }
		public bool SafetySwitch { get; set; }
		public new bool MouseMove { get; set; }

		/// <summary>The operator chooses an increment on the mode key.</summary>
		public void SelectIncState(short state)
		{
			IncState = state;
			if (IncStateChanged != null) IncStateChanged(this, new IncStateChangedEventArgs(state));
		}

		protected override void ShowState()
		{
			Text = ((MoveKeyModes)State).ToString();
		}
	}

	public class AxStepStatKey : StatKey
	{
		public AxStepStatKey() : base("Step", 3) { }
	}

	public class AxMoveStatKey : StatKey, IMoveKey
	{
		private short axis;

		public AxMoveStatKey() : base("A", 1) { }

		public short Axis { get { return axis; } set { axis = value; Text = "A" + value; } }
		public bool Cartesian { get; set; }
		public short KeyIndex { get; set; }
	}

	/// <summary>An override key whose step is 10 or, after ToggleRange, 1 percent.</summary>
	public class OverrideStatKey : StatKey, IOverrideKey
	{
		public bool FineRange;

		public OverrideStatKey(string label) : base(label, 101)
		{
			State = 100;
		}

		protected override short Step { get { return (short)(FineRange ? 1 : 10); } }

		public void ToggleRange()
		{
			FineRange = !FineRange;
		}
	}

	public class AxOvProStatKey : OverrideStatKey
	{
		public AxOvProStatKey() : base("OV Pro") { }
	}

	public class AxOvJogStatKey : OverrideStatKey
	{
		public AxOvJogStatKey() : base("OV Jog") { }
	}

	/// <summary>Switches the move keys between the robot's axes 1-6 (state 0) and the external
	/// axes 7 on (state 1); ReconfigExtAxis takes over the kernel's count of external axes.</summary>
	public class AxEAxisStatKey : StatKey, IEAxisKey
	{
		public short ExternalAxisCount;
		private short externalAxes;

		public AxEAxisStatKey() : base("E-Axis", 2) { }

		public MoveKeyModes MoveKeyMode { get; set; }
		public bool Cartesian { get; set; }

		public short[] MoveKeyMappings
		{
			get
			{
				short[] mappings = new short[6];
				for (short i = 0; i < 6; i++)
					mappings[i] = (short)(State == 0 ? i + 1 : (i < externalAxes ? i + 7 : 0));
				return mappings;
			}
		}

		public void ReconfigExtAxis()
		{
			externalAxes = ExternalAxisCount;
		}
	}

	public class AxIncStatKey : StatKey
	{
		public AxIncStatKey() : base("Inc", 6) { }
	}

	/// <summary>World, base, tool, axis (state 3).</summary>
	public class AxCoordStatKey : StatKey
	{
		public AxCoordStatKey() : base("Coord", 4) { }
	}

	public class AxDomStatKey : StatKey
	{
		public AxDomStatKey() : base("Dom", 2) { }
	}
}

namespace BelneVel.AxParaStatKeyLib
{
	/// <summary>A parameter key of a plug-in: shows its text and passes key presses on.</summary>
	public class AxParaStatKey : StatKey, IParameterKey
	{
		public AxParaStatKey() : base("", 1) { }

		public event IncrementEventHandler Increment;
		public event StateKeyEventHandler KeyClick;
		public new event StateKeyEventHandler KeyDown, KeyUp;
		public string Value { get; set; }

		protected override void ShowState() { }

		protected override void OnClick(EventArgs e)
		{
			if (KeyClick != null) KeyClick(this, new StateKeyEventArgs(true));
			base.OnClick(e);
		}

		public override void DoKeyDown(bool isPlusKey)
		{
			if (KeyDown != null) KeyDown(this, new StateKeyEventArgs(isPlusKey));
			if (Increment != null) Increment(this, new IncrementEventArgs(isPlusKey ? 1 : -1));
		}

		public override void DoKeyUp(bool isPlusKey)
		{
			if (KeyUp != null) KeyUp(this, new StateKeyEventArgs(isPlusKey));
		}
	}
}

namespace AxNewUserKeyBar
{
	/// <summary>The four user (technology) keys on the left.</summary>
	public class AxNewUserKeyBar : FlowLayoutPanel, ISupportInitialize
	{
		public readonly StatKey[] Keys = new StatKey[4];
		public bool SafetySwitch;

		public AxNewUserKeyBar()
		{
			FlowDirection = FlowDirection.TopDown;
			for (int i = 0; i < Keys.Length; i++) Controls.Add(Keys[i] = new StatKey("User" + (i + 1), 2));
		}

		public short UserMode { get; set; }

		public void DoKeyDown(short index) { Keys[index].DoKeyDown(true); }
		public void DoKeyUp(short index) { Keys[index].DoKeyUp(true); }
		public void SafetySwitchChanged(bool on) { SafetySwitch = on; }
		public void NewLanguage() { }
		public void BeginInit() { }
		public void EndInit() { }
	}
}

namespace BelneVel.VarStatKey
{
	/// <summary>A key for a value between MinValue and MaxValue, such as the pendant's contrast.</summary>
	public class VarRangeStatKey : Button
	{
		private int value;

		public int MinValue, MaxValue;
		public string KernelVar;
		public event EventHandler ValueChanged;

		public int Value { get { return value; } }

		public void SetModel(IKRCModel model)
		{
		}

		public new void KeyDown(bool isPlusKey)
		{
			value = Math.Max(MinValue, Math.Min(MaxValue, value + (isPlusKey ? 1 : -1)));
			Text = KernelVar + " " + value;
			if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
		}

		public new void KeyUp(bool isPlusKey)
		{
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			KeyDown(true);
		}
	}
}
