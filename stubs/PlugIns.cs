/*
 * Stand-ins for the plug-in host: the plug-in interfaces (BelneVel.PlugIn and its XEditor,
 * FileHandler and Editor parts), the plug-in loader over a fixed list, the window layouter that
 * holds the displays, and four plain plug-ins: a navigator listing a folder, a text editor for
 * SRC, DAT and SUB files, and the kernel plug-ins KrcRobotLogic and INLINEFORM that log their
 * commands to the cross log.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Commands;
using BelneVel.KRCModel.CrossKrc;
using BelneVel.PlugIn;
using BelneVel.PlugIn.Editor;
using BelneVel.PlugIn.FileHandler;
using BelneVel.PlugIn.XEditor;
using BelneVel.TechPackageServices;
using BelneVel.WindowLayout;

namespace BelneVel.PlugIn
{
	public enum PlugInRole { UserInterface, Navigator, Editor, KRC }
	public enum DispMode { Full, NavSize }

	public interface IPlugIn
	{
		CommandMap Commands { get; }
		void InvokeCommand(CommandIdentifyer command);
		void ShowHelp();
		void ShowConfiguration();
	}

	public interface IPlugInDisplay
	{
		DispMode DisplayMode { get; set; }
		void Apply();
		void Accept();
		void Cancel();
	}
}

namespace BelneVel.PlugIn.FileHandler
{
	public enum EditModes { Edit, View }

	public delegate void EditFileEventHandler(object sender, EditFileEventArgs ea);

	public class EditFileEventArgs : EventArgs
	{
		public EditFileEventArgs(string fileName, EditModes editMode) { FileName = fileName; EditMode = editMode; }
		public readonly string FileName;
		public readonly EditModes EditMode;
	}

	public interface IFileHandler
	{
		event EditFileEventHandler EditFile;
		bool EditorActive { set; }
		void RefreshDirectory();
	}
}

namespace BelneVel.PlugIn.XEditor
{
	public delegate void FullEditFileNameChangedEventHandler(object sender, FullEditFileNameChangedEventArgs ea);
	public delegate void BufferClosedEventHandler(object sender, BufferClosedEventArgs ea);
	public delegate void MarkerSet2SatzEventHandler(object sender, LineNumberChangedEventArgs ea);
	public delegate void IPNameChangedEventHandler(object sender, IPNameChangedEvent ea);

	public class FullEditFileNameChangedEventArgs : EventArgs
	{
		public FullEditFileNameChangedEventArgs(string name) { FullEditFileName = name; }
		public readonly string FullEditFileName;
	}

	public class BufferClosedEventArgs : EventArgs
	{
	}

	public class LineNumberChangedEventArgs : EventArgs
	{
		public LineNumberChangedEventArgs(short line) { newLineNumber = line; }
		public readonly short newLineNumber;
	}

	public class IPNameChangedEvent : EventArgs
	{
		public IPNameChangedEvent(string name) { newName = name; }
		public readonly string newName;
	}

	public interface IXEditor
	{
		event FullEditFileNameChangedEventHandler FullEditFileNameChanged;
		event BufferClosedEventHandler BufferClosed;
		event MarkerSet2SatzEventHandler MarkerSet2Satz;
		event IPNameChangedEventHandler IPNameChanged;
		void OpenBuffer(string fileName, EditModes mode);
	}
}

namespace BelneVel.PlugIn.Editor
{
	public enum DebugModes { None, Step1 }

	public interface IEditorDebug
	{
		DebugModes DebugMode { get; set; }
		bool CanDebug { get; }
	}

	public interface IEditorPlugIn
	{
		void OpenDocument(string fileName, EditModes mode);
	}
}

namespace BelneVel.WindowLayout
{
	public interface IWindowLayouter
	{
		IPlugInDisplay CurrentDisplay { get; }
	}

	/// <summary>The area that holds the plug-in displays; the one shown last is current.</summary>
	public class WindowLayouter : Panel, IWindowLayouter
	{
		public IPlugInDisplay CurrentDisplay { get; private set; }

		public void Show(IPlugInDisplay display)
		{
			Control control = (Control)display;
			control.Dock = DockStyle.Fill;
			if (!Controls.Contains(control)) Controls.Add(control);
			control.Show();
			control.BringToFront();
			CurrentDisplay = display;
		}
	}
}

namespace BelneVel.Loader
{
	public delegate void CurrentPlugInChangedHandler(PlugInData pd);

	public class PlugInData
	{
		public PlugInData(string name, PlugInRole role, Type type, string extensions)
		{
			Name = name; Role = role; Type = type; Extensions = extensions;
		}

		public readonly string Name, Extensions;
		public readonly PlugInRole Role;
		public readonly Type Type;
		public IPlugIn PlugIn;
		public IPlugInDisplay PlugInDisplay { get { return PlugIn as IPlugInDisplay; } }
	}

	public interface IPlugInLoader
	{
		PlugInData this[string name] { get; }
		void Load(PlugInData data);
		PlugInData Load(string name);
		void ShowPlugIn(PlugInData data, params object[] parameters);
		PlugInData GetCurrentPlugIn(PlugInRole role);
		PlugInData GetPrimaryPlugIn(PlugInRole role);
		PlugInData GetEditorPlugIn(string extension);
		event CurrentPlugInChangedHandler CurrentPlugInChanged;
	}

	/// <summary>Loads the fixed list of plug-ins and shows their displays in the layouter.</summary>
	public class PlugInLoader : IPlugInLoader
	{
		private IKRCModel model;
		private PlugInData current;

		public readonly PlugInData[] PlugIns =
		{
			new PlugInData("Navigator", PlugInRole.Navigator, typeof(NavigatorPlugIn), ""),
			new PlugInData("Editor", PlugInRole.Editor, typeof(EditorPlugIn), ".SRC.DAT.SUB"),
			new PlugInData("KrcRobotLogic", PlugInRole.KRC, typeof(KrcPlugIn), ""),
			new PlugInData("INLINEFORM", PlugInRole.KRC, typeof(KrcPlugIn), "")
		};

		public PlugInLoader(IKRCModel model)
		{
			this.model = model;
		}

		public event CurrentPlugInChangedHandler CurrentPlugInChanged;

		public PlugInData this[string name]
		{
			get { return Array.Find(PlugIns, delegate(PlugInData d) { return string.Compare(d.Name, name, true) == 0; }); }
		}

		public void Load(PlugInData data)
		{
			if (data.PlugIn != null) return;
			data.PlugIn = (IPlugIn)Activator.CreateInstance(data.Type, model, data);
			if (data.PlugInDisplay != null) ((Control)data.PlugIn).VisibleChanged += OnDisplayVisibleChanged;
		}

		/// <summary>When the current display is hidden while the layouter is seen, the display under
		/// it that is still seen is shown as current again.</summary>
		private void OnDisplayVisibleChanged(object sender, EventArgs e)
		{
			WindowLayouter layouter = (WindowLayouter)model.GetService(typeof(IWindowLayouter));
			if (((Control)sender).Visible || layouter.CurrentDisplay != sender || !layouter.Visible) return;
			foreach (Control control in layouter.Controls)
			{
				PlugInData data = Array.Find(PlugIns, delegate(PlugInData d) { return d.PlugIn == control; });
				if (control.Visible && data != null) { ShowPlugIn(data); return; }
			}
		}

		public PlugInData Load(string name)
		{
			PlugInData data = this[name];
			if (data != null) Load(data);
			return data;
		}

		public void ShowPlugIn(PlugInData data, params object[] parameters)
		{
			Load(data);
			((WindowLayouter)model.GetService(typeof(IWindowLayouter))).Show(data.PlugInDisplay);
			current = data;
			model.Commands.SetSoftKeyBar(data.PlugIn, new SoftKeyBarEventArgs(new SoftKeyBar(data.Name.ToUpper(), "MAIN")));
			if (CurrentPlugInChanged != null) CurrentPlugInChanged(data);
		}

		/// <summary>The navigator counts as the user interface plug-in.</summary>
		private static bool Fits(PlugInData data, PlugInRole role)
		{
			return data.Role == role || (role == PlugInRole.UserInterface && data.Role == PlugInRole.Navigator);
		}

		public PlugInData GetCurrentPlugIn(PlugInRole role)
		{
			return current != null && Fits(current, role) ? current : null;
		}

		public PlugInData GetPrimaryPlugIn(PlugInRole role)
		{
			return Array.Find(PlugIns, delegate(PlugInData d) { return Fits(d, role); });
		}

		public PlugInData GetEditorPlugIn(string extension)
		{
			string ext = extension.StartsWith(".") ? extension : "." + extension;
			return Array.Find(PlugIns, delegate(PlugInData d) { return d.Extensions.Contains(ext.ToUpper()); });
		}
	}

	/// <summary>The common part of the stand-in plug-ins with a display.</summary>
	public class DisplayPlugIn : UserControl, IPlugIn, IPlugInDisplay
	{
		protected IKRCModel model;
		protected PlugInData data;
		protected Label header = new Label();

		public DisplayPlugIn(IKRCModel model, PlugInData data)
		{
			this.model = model;
			this.data = data;
			header.Dock = DockStyle.Top;
			header.Text = data.Name;
			Controls.Add(header);
		}

		public CommandMap Commands { get { return null; } }
		public DispMode DisplayMode { get; set; }

		public void InvokeCommand(CommandIdentifyer command)
		{
			((IPlugInLoader)model.GetService(typeof(IPlugInLoader))).ShowPlugIn(data, command);
		}

		public void ShowHelp()
		{
			header.Text = data.Name + " - help";
		}

		public void ShowConfiguration()
		{
			header.Text = data.Name + " - configuration";
		}

		public virtual void Apply() { }
		public virtual void Accept() { }
		public virtual void Cancel() { }
	}

	/// <summary>Lists the files of a folder; a double click asks to edit one.</summary>
	public class NavigatorPlugIn : DisplayPlugIn, IFileHandler
	{
		public readonly ListBox Files = new ListBox();
		public string Folder = Directory.GetCurrentDirectory();

		public NavigatorPlugIn(IKRCModel model, PlugInData data) : base(model, data)
		{
			Files.Dock = DockStyle.Fill;
			Files.DoubleClick += delegate { Accept(); };
			Controls.Add(Files);
			Files.BringToFront();
			RefreshDirectory();
		}

		public event EditFileEventHandler EditFile;

		public bool EditorActive
		{
			set { header.Text = data.Name + (value ? " - editor active" : ""); }
		}

		public void RefreshDirectory()
		{
			Files.Items.Clear();
			foreach (string file in Directory.GetFiles(Folder)) Files.Items.Add(Path.GetFileName(file));
		}

		/// <summary>Asks to edit the selected file.</summary>
		public override void Accept()
		{
			if (Files.SelectedItem != null && EditFile != null)
				EditFile(this, new EditFileEventArgs(Path.Combine(Folder, (string)Files.SelectedItem), EditModes.Edit));
		}
	}

	/// <summary>A text editor of one buffer that also holds the program pointer's line and name.</summary>
	public class EditorPlugIn : DisplayPlugIn, IXEditor, IEditorDebug
	{
		public readonly TextBox Buffer = new TextBox();
		public string FileName = "";

		public EditorPlugIn(IKRCModel model, PlugInData data) : base(model, data)
		{
			Buffer.Multiline = true;
			Buffer.ScrollBars = ScrollBars.Both;
			Buffer.Dock = DockStyle.Fill;
			Controls.Add(Buffer);
			Buffer.BringToFront();
		}

		public event FullEditFileNameChangedEventHandler FullEditFileNameChanged;
		public event BufferClosedEventHandler BufferClosed;
		public event MarkerSet2SatzEventHandler MarkerSet2Satz;
		public event IPNameChangedEventHandler IPNameChanged;

		public DebugModes DebugMode { get; set; }
		public bool CanDebug { get { return FileName.Length > 0; } }

		public void OpenBuffer(string fileName, EditModes mode)
		{
			FileName = fileName;
			Buffer.Text = File.ReadAllText(fileName);
			Buffer.ReadOnly = mode == EditModes.View;
			header.Text = fileName;
			((IPlugInLoader)model.GetService(typeof(IPlugInLoader))).ShowPlugIn(data);
			if (FullEditFileNameChanged != null) FullEditFileNameChanged(this, new FullEditFileNameChangedEventArgs(fileName));
		}

		/// <summary>Moves the program pointer's marker to a line.</summary>
		public void SetMarker(short line)
		{
			if (MarkerSet2Satz != null) MarkerSet2Satz(this, new LineNumberChangedEventArgs(line));
		}

		/// <summary>Names the program that the program pointer is in.</summary>
		public void SetIPName(string name)
		{
			if (IPNameChanged != null) IPNameChanged(this, new IPNameChangedEvent(name));
		}

		public override void Apply()
		{
			File.WriteAllText(FileName, Buffer.Text);
		}

		public override void Accept()
		{
			Apply();
			Cancel();
		}

		public override void Cancel()
		{
			FileName = "";
			Buffer.Text = "";
			if (FullEditFileNameChanged != null) FullEditFileNameChanged(this, new FullEditFileNameChangedEventArgs(""));
			if (BufferClosed != null) BufferClosed(this, new BufferClosedEventArgs());
		}
	}

	/// <summary>A kernel plug-in: its commands go to the cross log; INLINEFORM 3100 switches the
	/// online optimization.</summary>
	public class KrcPlugIn : IPlugIn
	{
		private IKRCModel model;
		private PlugInData data;

		public KrcPlugIn(IKRCModel model, PlugInData data)
		{
			this.model = model;
			this.data = data;
		}

		public CommandMap Commands { get { return null; } }

		public void InvokeCommand(CommandIdentifyer command)
		{
			CrossLogCommands.Append(string.Format("{0} {1} {2}", data.Name, command.ProcID, command.ParamList));
			TechPackageManager manager = (TechPackageManager)model.GetService(typeof(ITechPackageManager));
			if (data.Name == "INLINEFORM" && command.ProcID == 3100)
				manager.OnlineOptimization = !manager.OnlineOptimization;
		}

		public void ShowHelp() { }
		public void ShowConfiguration() { }
	}
}
