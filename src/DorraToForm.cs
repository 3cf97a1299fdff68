/*
 * The main window. It creates the command bars, the status key bars and the dispatcher, builds the
 * model with its services, joins the plug-in event sink, the pendant keys and the status bar,
 * loads the command bars from the ini files and shows the navigator. A double click exits or
 * minimizes the HMI as the mouse features of the config file say, after a question when the exit
 * dialog is enabled.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Forms;
using BelneVel.AxControls;
using BelneVel.HMI.KRCPanelProvider;
using BelneVel.KCPKeyHandling.KCPFilter;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Commands;
using BelneVel.KRCModel.Messages;
using BelneVel.KRCStatusBar;
using BelneVel.Loader;
using BelneVel.TechPackageServices;
using BelneVel.WindowLayout;

namespace BelneVel.HMI
{
	internal class DorraToForm : Form
	{
		internal KeyBar menuBar = new KeyBar();
		internal KeyBar softKeyBar = new KeyBar();
		internal LeftStatusKeyBar leftStatusKeyBar;
		internal RightStatusKeyBar rightStatusKeyBar;
		internal WindowLayouter windowLayouter = new WindowLayouter();
		internal KRCStatusBar.StatusBar statusBar = new KRCStatusBar.StatusBar();
		internal KcpKeyFilter kcpKeyFilter = new KcpKeyFilter();
		internal CommandsImpl commands;
		internal IKRCModel model;
		private CurrentPlugInEventSink eventSink;

		internal DorraToForm()
		{
			EventSender.ApplicationInit();
			Text = "dorrato";
			Size = new System.Drawing.Size(1024, 768);

			leftStatusKeyBar = new LeftStatusKeyBar();
			rightStatusKeyBar = new RightStatusKeyBar();
			commands = new CommandsImpl(menuBar, softKeyBar, leftStatusKeyBar, rightStatusKeyBar);
			model = KRCModelFactory.CreateModel(commands, this);
			MessageView messageView = new MessageView(model.Messages);
			model.AddService(typeof(IPlugInLoader), new PlugInLoader(model));
			model.AddService(typeof(IWindowLayouter), windowLayouter);
			model.AddService(typeof(KcpKeyFilter), kcpKeyFilter);
			model.AddService(typeof(ITechPackageManager), new TechPackageManager());
			Config.krcModel = model;
			EventSender.ApplicationProgress(30, "Model");

			leftStatusKeyBar.SetModel(model);
			rightStatusKeyBar.SetModel(model);
			eventSink = new CurrentPlugInEventSink(model);
			eventSink.Init();
			kcpKeyFilter.KcpKey += new KcpKeyEventHandler(leftStatusKeyBar.OnKcpKey);
			kcpKeyFilter.KcpKey += new KcpKeyEventHandler(rightStatusKeyBar.OnKcpKey);
			EventSender.ApplicationProgress(60, "PlugIns");

			commands.ReinitCommandBars(Config.CommandKeyIni.MenuKeyIniFullPath, Config.CommandKeyIni.MenuKeyUserIniFullPath,
				Config.CommandKeyIni.SoftKeyIniFullPath, Config.CommandKeyIni.SoftKeyUserIniFullPath);
			((ICommands)commands).SetMenuBar(this, new MenuBarEventArgs(new MenuBarIdentifyer("HMI", "MAIN")));
			HMIPanelProvider panelProvider = new HMIPanelProvider();
			statusBar.AddPanel(panelProvider, "XeditIP", new NameValueCollection());
			statusBar.AddPanel(panelProvider, "ProIPName", new NameValueCollection());

			windowLayouter.Dock = DockStyle.Fill;
			leftStatusKeyBar.Dock = DockStyle.Left;
			rightStatusKeyBar.Dock = DockStyle.Right;
			messageView.Dock = menuBar.Dock = DockStyle.Top;
			statusBar.Dock = softKeyBar.Dock = DockStyle.Bottom;
			Controls.AddRange(new Control[] { windowLayouter, leftStatusKeyBar, rightStatusKeyBar, messageView, menuBar, statusBar, softKeyBar });
			statusBar.DoubleClick += new EventHandler(OnWindowDoubleClick);
			DoubleClick += new EventHandler(OnWindowDoubleClick);

			((ICommands)commands).Invoke(new ModulProcIdentifyer("HMI", (short)HMI_MP.ShowNavigator));
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			EventSender.ApplicationReady();
		}

		protected override void OnClosed(EventArgs e)
		{
			eventSink.Dispose();
			base.OnClosed(e);
		}

		private void OnWindowDoubleClick(object sender, EventArgs e)
		{
			if (Config.MouseFeature.ExitWithDoubleClick)
				Confirm(DialogMessages.DoYouWantExit, new EventHandler(OnExit));
			else if (Config.MouseFeature.MinimizeWithDoubleClick)
				Confirm(DialogMessages.DoYouWantMinimize, new EventHandler(OnMinimize));
		}

		/// <summary>Runs the action at once, or after a Yes to the question when the exit dialog is enabled.</summary>
		private void Confirm(DialogMessages question, EventHandler action)
		{
			if (!Config.MouseFeature.EnableExitDialog)
			{
				action(this, EventArgs.Empty);
				return;
			}
			DialogData dialog = MessageHelper.CreateDialog(question, "Yes", "No");
			dialog.Answered += delegate { if (dialog.Answer == 0) action(this, EventArgs.Empty); };
			model.Messages.Add(dialog);
		}

		private void OnExit(object sender, EventArgs e)
		{
			EventSender.SendStopKRC();
			Close();
		}

		private void OnMinimize(object sender, EventArgs e)
		{
			WindowState = FormWindowState.Minimized;
		}
	}
}
