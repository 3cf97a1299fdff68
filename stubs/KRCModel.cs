/*
 * Stand-in for the controller kernel's object model (BelneVel.KRCModel): the model that hands out
 * services, commands, messages, log book, language and user text, its element base class, the
 * operator message list with a view of it, and the cross log of commands sent to the kernel.
 * Nothing here talks to a kernel; the state lives in memory.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Windows.Forms;
using BelneVel.KRCModel.Commands;
using BelneVel.KRCModel.Language;
using BelneVel.KRCModel.LogBook;
using BelneVel.KRCModel.Messages;

namespace BelneVel.KRCModel
{
	public interface IKRCModel : IServiceProvider
	{
		void AddService(Type serviceType, object service);
		ICommands Commands { get; }
		IMessages Messages { get; }
		ILogBook LogBook { get; }
		ILanguage Language { get; }
		IUserText UserText { get; }
		short UserMode { get; set; }
		event EventHandler UserModeChanged;
		string ExpandMetaPath(string path);
	}

	public class ModelElementImpl : IServiceProvider, IDisposable
	{
		protected bool disposed;
		private ModelElementImpl parent;

		public ModelElementImpl Parent
		{
			get { return parent; }
			set
			{
				parent = value;
				OnParentChanged(EventArgs.Empty);
			}
		}

		protected virtual void OnParentChanged(EventArgs e)
		{
		}

		public virtual object GetService(Type serviceType)
		{
			return null;
		}

		public void Dispose()
		{
			Dispose(true);
			disposed = true;
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	public class KRCModelImpl : ModelElementImpl, IKRCModel
	{
		private Hashtable services = new Hashtable();
		private ICommands commands;
		private MessageList messages = new MessageList();
		private LogBookImpl logBook = new LogBookImpl();
		private LanguageImpl language = new LanguageImpl();
		private UserTextImpl userText = new UserTextImpl();
		private short userMode;

		public KRCModelImpl(ICommands commands)
		{
			this.commands = commands;
			((ModelElementImpl)commands).Parent = this;
		}

		public void SetSynchronizeInvoke(ISynchronizeInvoke synchronizeInvoke)
		{
			SyncronizeCallback.target = synchronizeInvoke;
		}

		public void AddService(Type serviceType, object service)
		{
			services[serviceType] = service;
		}

		public override object GetService(Type serviceType)
		{
			return services[serviceType];
		}

		public ICommands Commands { get { return commands; } }
		public IMessages Messages { get { return messages; } }
		public ILogBook LogBook { get { return logBook; } }
		public ILanguage Language { get { return language; } }
		public IUserText UserText { get { return userText; } }

		public short UserMode
		{
			get { return userMode; }
			set
			{
				userMode = value;
				if (UserModeChanged != null) UserModeChanged(this, EventArgs.Empty);
			}
		}

		public event EventHandler UserModeChanged;

		/// <summary>Replaces each %Name% by the application setting Name and turns '\' into this
		/// machine's separator. An unknown name throws a KRCException.</summary>
		public string ExpandMetaPath(string path)
		{
			string[] parts = path.Split('%');
			for (int i = 1; i < parts.Length - 1; i += 2)
			{
				string value = ConfigurationManager.AppSettings[parts[i]];
				if (value == null)
					throw new KRCException(new MessageData(MessageData.MessageTypes.MsgOk, "KRCModel", 1, "KRCModel", "UnknownMetaPath", new string[] { parts[i] }));
				parts[i] = value;
			}
			return string.Concat(parts).Replace('\\', Path.DirectorySeparatorChar);
		}
	}

	public class KRCException : Exception
	{
		private MessageData messageData;

		public KRCException(MessageData messageData) : base(messageData.Key)
		{
			this.messageData = messageData;
		}

		public MessageData MessageData { get { return messageData; } }
	}

	/// <summary>Calls a handler on the thread of the model's synchronizing object.</summary>
	public static class SyncronizeCallback
	{
		internal static ISynchronizeInvoke target;

		public static void Invoke(object sender, Delegate handler, EventArgs ea)
		{
			if (target != null && target.InvokeRequired)
				target.Invoke(handler, new object[] { sender, ea });
			else
				handler.DynamicInvoke(sender, ea);
		}
	}

	public interface IUserText
	{
		event ConfigChangedEventHandler ConfigChanged;
	}

	public class UserTextImpl : IUserText
	{
		public event ConfigChangedEventHandler ConfigChanged;

		/// <summary>Loads the user texts again, as after a change of their configuration.</summary>
		public void Reload()
		{
			if (ConfigChanged != null) ConfigChanged(this, EventArgs.Empty);
		}
	}

	public delegate void ConfigChangedEventHandler(object sender, EventArgs e);
}

namespace BelneVel.KRCModel.Language
{
	public delegate void LanguageChangedEventHandler(object sender, LanguageChangedEventArgs e);

	public class LanguageChangedEventArgs : EventArgs
	{
	}

	public interface ILanguage
	{
		event LanguageChangedEventHandler LanguageChanged;
		void RefreshLangDB();
	}

	public class LanguageImpl : ILanguage
	{
		public event LanguageChangedEventHandler LanguageChanged;

		public void RefreshLangDB()
		{
			if (LanguageChanged != null) LanguageChanged(this, new LanguageChangedEventArgs());
		}
	}
}

namespace BelneVel.KRCModel.Messages
{
	public delegate void MessageEventHandler(object sender, MessageEventArgs ea);

	public class MessageEventArgs : EventArgs
	{
		public MessageEventArgs(MessageData message) { Message = message; }
		public readonly MessageData Message;
	}

	public class MessageData
	{
		public enum MessageTypes { MsgInfo, MsgState, MsgOk, MsgDialog }

		public readonly MessageTypes Type;
		public readonly string Source, Module, Key;
		public readonly int Number;
		public readonly string[] Parameters;
		internal MessageList list;

		public MessageData(MessageTypes type, string source, int number, string module, string key, string[] parameters)
		{
			Type = type; Source = source; Number = number; Module = module; Key = key; Parameters = parameters;
		}

		public void Remove()
		{
			if (list != null) list.Remove(this);
		}

		public override string ToString()
		{
			return string.Format("{0} {1} {2} {3}", Module, Number, Key, string.Join(", ", Parameters));
		}
	}

	public class DialogData : MessageData
	{
		private int answer = -1;

		public DialogData(string source, int number, string module, string key, string[] answers)
			: base(MessageTypes.MsgDialog, source, number, module, key, new string[0])
		{
			Answers = Array.FindAll(answers, delegate(string a) { return a.Length > 0; });
		}

		public readonly string[] Answers;
		public object Tag;
		public event MessageEventHandler Answered;

		/// <summary>The index of the chosen answer, -1 while open. Setting it closes the dialog.</summary>
		public int Answer
		{
			get { return answer; }
			set
			{
				answer = value;
				Remove();
				if (Answered != null) Answered(this, new MessageEventArgs(this));
			}
		}
	}

	public interface IMessages
	{
		MessageData CreateMessage(MessageData.MessageTypes type, string source, int number, string module, string key, string[] parameters);
		DialogData CreateDialog(string source, int number, string module, string key, string[] answers);
		MessageData Add(MessageData message);
	}

	/// <summary>The operator message list.</summary>
	public class MessageList : IMessages
	{
		public readonly ArrayList Items = new ArrayList();
		public event EventHandler Changed;

		public MessageData CreateMessage(MessageData.MessageTypes type, string source, int number, string module, string key, string[] parameters)
		{
			return new MessageData(type, source, number, module, key, parameters);
		}

		public DialogData CreateDialog(string source, int number, string module, string key, string[] answers)
		{
			return new DialogData(source, number, module, key, answers);
		}

		public MessageData Add(MessageData message)
		{
			message.list = this;
			Items.Add(message);
			OnChanged();
			return message;
		}

		public void Remove(MessageData message)
		{
			Items.Remove(message);
			OnChanged();
		}

		private void OnChanged()
		{
			if (Changed != null) Changed(this, EventArgs.Empty);
		}
	}

	/// <summary>Lists the messages; the answers of the newest dialog are buttons.</summary>
	public class MessageView : Panel
	{
		private MessageList messages;
		private ListBox list = new ListBox();
		private FlowLayoutPanel answers = new FlowLayoutPanel();

		public MessageView(IMessages messages)
		{
			this.messages = (MessageList)messages;
			list.Dock = DockStyle.Fill;
			answers.Dock = DockStyle.Right;
			answers.AutoSize = true;
			Controls.AddRange(new Control[] { list, answers });
			Height = 80;
			this.messages.Changed += delegate { ShowMessages(); };
		}

		private void ShowMessages()
		{
			list.Items.Clear();
			answers.Controls.Clear();
			foreach (MessageData message in messages.Items)
			{
				list.Items.Add(message);
				DialogData dialog = message as DialogData;
				if (dialog == null) continue;
				answers.Controls.Clear();
				for (int i = 0; i < dialog.Answers.Length; i++)
				{
					Button button = new Button();
					button.Text = dialog.Answers[i];
					button.Tag = i;
					button.Click += delegate(object sender, EventArgs e) { dialog.Answer = (int)((Button)sender).Tag; };
					answers.Controls.Add(button);
				}
			}
		}
	}
}

namespace BelneVel.KRCModel.LogBook
{
	public class LogData
	{
		public enum LogClasses { CL_Info }
		public enum LogTypes { LT_HMI }

		public readonly string Text;

		public LogData(string text) { Text = text; }
	}

	public interface ILogBook
	{
		LogData CreateLog(LogData.LogClasses logClass, LogData.LogTypes logType, string source, uint number, string module, string key, string[] parameters);
	}

	public class LogBookImpl : ILogBook
	{
		public LogData CreateLog(LogData.LogClasses logClass, LogData.LogTypes logType, string source, uint number, string module, string key, string[] parameters)
		{
			return new LogData(string.Format("{0} {1} {2} {3} {4}", logType, module, number, key, string.Join(", ", parameters)));
		}
	}
}

namespace BelneVel.KRCModel.CrossKrc
{
	/// <summary>The log of the commands sent to the kernel.</summary>
	public static class CrossLogCommands
	{
		public enum ShowLogType { ShowNormal, ShowAsMinimized, ShowAsNavigator }

		public static readonly ArrayList Lines = new ArrayList();
		public static bool Logging = true;
		public static Form Window;
		public static ShowLogType Shown;

		public static void Append(string line)
		{
			if (Logging) Lines.Add(DateTime.Now.ToString("HH:mm:ss ") + line);
		}

		public static void ShowLog(ShowLogType show)
		{
			Shown = show;
			if (Window == null || Window.IsDisposed)
			{
				Window = new Form();
				Window.Text = "Cross log";
				TextBox text = new TextBox();
				text.Multiline = true;
				text.ReadOnly = true;
				text.ScrollBars = ScrollBars.Both;
				text.Dock = DockStyle.Fill;
				Window.Controls.Add(text);
			}
			Window.Controls[0].Text = string.Join(Environment.NewLine, (string[])Lines.ToArray(typeof(string)));
			Window.Show();
			Window.WindowState = show == ShowLogType.ShowAsMinimized ? FormWindowState.Minimized
				: show == ShowLogType.ShowAsNavigator ? FormWindowState.Maximized : FormWindowState.Normal;
		}

		public static void SaveCrossLog(string fileName)
		{
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
				File.WriteAllLines(fileName, (string[])Lines.ToArray(typeof(string)));
			}
			catch (Exception e)
			{
				throw new KRCException(new MessageData(MessageData.MessageTypes.MsgOk, "CrossKrc", 2, "CrossKrc", "SaveCrossLogFailed", new string[] { fileName, e.Message }));
			}
		}

		public static void ClearCrossLog()
		{
			Lines.Clear();
		}

		public static void SetLogOption(bool on)
		{
			Logging = on;
		}
	}
}
