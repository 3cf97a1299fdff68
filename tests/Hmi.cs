using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BelneVel.AxControls;
using BelneVel.KRCModel.Commands;
using BelneVel.KRCModel.Messages;
using BelneVel.KRCModel.Robot;
using BelneVel.Loader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelneVel.HMI.Tests
{
	/// <summary>The program's main window over the stand-ins, shown as HMIAppl shows it.</summary>
	internal class Hmi
	{
		internal readonly DorraToForm Form = new DorraToForm();

		internal Hmi(bool show = true)
		{
			if (show) Form.Show();
		}

		internal ICommands Commands { get { return Form.commands; } }
		internal MessageList Messages { get { return (MessageList)Form.model.Messages; } }
		internal PlugInLoader Loader { get { return (PlugInLoader)Form.model.GetService(typeof(IPlugInLoader)); } }
		internal static RobotImpl Robot { get { return (RobotImpl)RobotImpl.Instance; } }

		internal void Invoke(string module, short procID, string parameters = "")
		{
			Commands.Invoke(new ModulProcIdentifyer(module, procID, parameters));
		}

		internal void Invoke(HMI_MP procID, string parameters = "")
		{
			Invoke("HMI", (short)procID, parameters);
		}

		/// <summary>The keys of the messages in the list, such as "CommandFailed".</summary>
		internal string[] MessageKeys
		{
			get { return Messages.Items.Cast<MessageData>().Select(m => m.Key).ToArray(); }
		}

		internal MessageData Message(string key)
		{
			return Messages.Items.Cast<MessageData>().Single(m => m.Key == key);
		}

		internal static KeyEntry Entry(KeyBar bar, string name)
		{
			return bar.Bars.Values.Cast<ArrayList>().SelectMany(keys => keys.Cast<KeyEntry>()).First(k => k.Name == name);
		}

		internal static string[] Shown(KeyBar bar)
		{
			return bar.Controls.Cast<Control>().Select(c => c.Name).ToArray();
		}

		/// <summary>The control shown in a panel of the right status key bar.</summary>
		internal Control RightKey(int panel)
		{
			return Form.rightStatusKeyBar.Controls["ButtonPanel" + panel].Controls[0];
		}

		internal T LeftKey<T>(string name) where T : Control
		{
			return (T)Form.leftStatusKeyBar.Controls[name];
		}

		/// <summary>Runs a test in an application domain whose config file has one section replaced;
		/// gives what the test stored under "result".</summary>
		internal static object WithSection(string name, string xml, CrossAppDomainDelegate test)
		{
			AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
			string file = Path.Combine(setup.ApplicationBase, name + Guid.NewGuid() + ".config");
			File.WriteAllText(file, Regex.Replace(File.ReadAllText(setup.ConfigurationFile), "<" + name + ">.*?</" + name + ">", xml, RegexOptions.Singleline));
			setup.ConfigurationFile = file;
			AppDomain domain = AppDomain.CreateDomain(name, null, setup);
			try
			{
				domain.DoCallBack(test);
				return domain.GetData("result");
			}
			finally
			{
				AppDomain.Unload(domain);
				File.Delete(file);
			}
		}
	}
}
