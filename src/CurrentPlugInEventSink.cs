/*
 * Connects the current plug-ins to each other. When the loader reports a new editor or navigator,
 * the event subscriptions move to it, so the file browser's EditFile opens the file in a matching
 * editor and the editor's file-name and buffer events update the browser. A program-state change
 * of interpreter 1 puts the debugger into Step1 when no debug mode is set. Init must run after
 * construction to fetch services, subscribe and create the command helpers; Dispose detaches the
 * plug-in and program-state handlers.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using BelneVel.PlugIn.XEditor;
using BelneVel.PlugIn.FileHandler;
using BelneVel.PlugIn.Editor;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.Loader;

namespace BelneVel.HMI
{
	public class CurrentPlugInEventSink : IDisposable
	{
		public CurrentPlugInEventSink(IKRCModel model)
		{
			krcModel = model;
		}
		public void Init()
		{
			// Services are fetched here rather than in the constructor, so the model must provide
			// IPlugInLoader and IRobot by the time Init is called.
			plugInLoader = (IPlugInLoader)krcModel.GetService(typeof(IPlugInLoader));
			robot = (IRobot)krcModel.GetService(typeof(IRobot));
			plugInLoader.CurrentPlugInChanged += new CurrentPlugInChangedHandler(OnCurrentPlugInChanged);
			robot.Interpreters[1].ProgramStateChanged += new ProgramStateChangedEventHandler(OnProgramStateChanged);
            hmiCommands = new HmiCommands(krcModel);
            commandStateManager = new CommandStateManager(krcModel);
		}

		private void OnCurrentPlugInChanged(PlugInData pd)
		{
			switch(pd.Role)
			{
				// An editor plug-in is tried both as IXEditor and as IEditorDebug; `as` yields
				// null for whichever it does not implement. Other roles are ignored.
				case PlugIn.PlugInRole.Editor:
					SetCurrentEditor(pd.PlugIn as IXEditor);
					SetCurrentDebugger(pd.PlugIn as IEditorDebug);
					break;
				case PlugIn.PlugInRole.Navigator:
					SetCurrentNavigator(pd.PlugIn as IFileHandler);
					break;
			}
		}
		private void SetCurrentEditor(IXEditor editor)
		{
			// The old editor is unsubscribed before replacement, so an inactive editor no longer
			// raises events here. Passing the same editor again does nothing. The panel-provider
			// fields are set only for a non-null editor.
			if (XEditor != editor)
			{
				if (XEditor != null)
				{
					XEditor.FullEditFileNameChanged -= new FullEditFileNameChangedEventHandler(OnFullEditFileNameChanged);
					XEditor.BufferClosed -= new BufferClosedEventHandler(OnBufferClosed);
				}
				XEditor = editor;
				if (XEditor != null)
				{
					XEditor.FullEditFileNameChanged += new FullEditFileNameChangedEventHandler(OnFullEditFileNameChanged);
					XEditor.BufferClosed += new BufferClosedEventHandler(OnBufferClosed);
                    KRCPanelProvider.XeditIPContents.xedit = XEditor;
                    KRCPanelProvider.XeditProIPNameContents.xedit = XEditor;
				}
			}
		}
		private void SetCurrentNavigator(IFileHandler navigator)
		{
			if (filehandler != navigator)
			{
				if (filehandler != null) filehandler.EditFile -= new EditFileEventHandler(OnFileHandlerEditFile);
				filehandler = navigator;
				if (filehandler != null) filehandler.EditFile += new EditFileEventHandler(OnFileHandlerEditFile);
			}
		}
		private void SetCurrentDebugger(IEditorDebug debugger)
		{
			this.debugger = debugger;
		}
		private void OnFullEditFileNameChanged(object sender, FullEditFileNameChangedEventArgs ea)
		{
			// The browser counts an editor as active exactly when the editor reports a non-empty
			// file name.
			filehandler.EditorActive = (ea.FullEditFileName != string.Empty);
		}
		private void OnBufferClosed(object sender, BufferClosedEventArgs ea)
		{
			((Control)XEditor).Hide();
			filehandler.RefreshDirectory();
		}
		private void OnFileHandlerEditFile(object sender, EditFileEventArgs ea)
		{
			// The editor is looked up by the file's extension, with the primary editor plug-in as
			// fallback. The plug-in is shown first if it has no display yet.
			PlugInData pd = plugInLoader.GetEditorPlugIn(System.IO.Path.GetExtension(ea.FileName));
			if (pd == null) pd = plugInLoader.GetPrimaryPlugIn(PlugIn.PlugInRole.Editor);

			if (pd.PlugInDisplay == null) plugInLoader.ShowPlugIn(pd);

			// A display implementing IEditorPlugIn gets OpenDocument; otherwise the display is
			// treated as IXEditor and gets OpenBuffer with the requested edit mode.
			if (pd.PlugInDisplay is IEditorPlugIn)
			{
				((IEditorPlugIn)pd.PlugIn).OpenDocument(ea.FileName, ea.EditMode);
			}
			else
			{
				((IXEditor)pd.PlugInDisplay).OpenBuffer(ea.FileName, ea.EditMode);
			}
			if (TraceSwitches.General.TraceInfo) Trace.WriteLine("OnFileHandlerEditFile: " + ea.FileName);
		}
		private void OnProgramStateChanged(object sender, ProgramStateChangedEventArgs ea)
		{
			// A change to Stopping is passed over; any other new state may switch the debugger to
			// Step1.
			if (ea.NewProState == ProStates.Stopping)
			{
			}
			else
			{
				if (debugger != null && debugger.DebugMode == DebugModes.None)
				{
					if (debugger.CanDebug)
					{
						debugger.DebugMode = DebugModes.Step1;
					}
					else
					{
						// When the current debugger cannot debug, the editor registered for "SRC"
						// becomes the debugger before Step1 is set.
						PlugInData pd = plugInLoader.GetEditorPlugIn("SRC");
						SetCurrentDebugger(pd != null ? pd.PlugIn as IEditorDebug : null);
						if (debugger != null) debugger.DebugMode = DebugModes.Step1;
					}
				}
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			plugInLoader.CurrentPlugInChanged -= new CurrentPlugInChangedHandler(OnCurrentPlugInChanged);
			robot.Interpreters[1].ProgramStateChanged -= new ProgramStateChangedEventHandler(OnProgramStateChanged);
			SetCurrentEditor(null);
			SetCurrentNavigator(null);
		}

		#endregion

		#region internal member
		private IFileHandler filehandler;
		private IXEditor XEditor;
		private IEditorDebug debugger;
		private IKRCModel krcModel;
		private IPlugInLoader plugInLoader;
		private IRobot robot;
        private CommandStateManager commandStateManager;
		private HmiCommands hmiCommands;

		#endregion
	}
}
