/*
 * Keeps menu entries and popup menus in step with the robot. On construction it enables the
 * network archive and restore entries depending on a registry key. It then listens for
 * operation-mode changes and for program-state changes of interpreter 1, and recomputes which
 * popups and the tool-activate button are enabled. The last seen mode and state are cached in
 * fields because each event carries only one of them. Dispose detaches both handlers from the
 * robot.
 */
using BelneVel.KRCModel;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.KRCModel.Commands;
using Microsoft.Win32;

namespace BelneVel.HMI
{
    class CommandStateManager
    {
        internal CommandStateManager(IKRCModel krcModel)
        {
            this.krcModel = krcModel;
            robot = (IRobot)krcModel.GetService(typeof(IRobot));
            EnableNetArchiveRestoreMPs();
            robot.ModeOperationChanged += new ModeOperationChangedEventHandler(OnModeOPChanged);
            // Only interpreter index 1 drives the enabling; its state is cached in
            // currentProState1.
            robot.Interpreters[1].ProgramStateChanged += new ProgramStateChangedEventHandler(OnProgramState1Changed);
        }
        internal void Dispose()
        {
            // Removing a freshly created delegate works because delegates compare equal when they
            // target the same method on the same instance.
            robot.ModeOperationChanged -= new ModeOperationChangedEventHandler(OnModeOPChanged);
            robot.Interpreters[1].ProgramStateChanged -= new ProgramStateChangedEventHandler(OnProgramState1Changed);
        }
        private void OnModeOPChanged(object sender, ModeOperationChangedEventArgs e)
        {
            currentModeOp = e.NewModeOp;
            EnableDummyPopups();
        }
        private void OnProgramState1Changed(object sender, ProgramStateChangedEventArgs e)
        {
            currentProState1 = e.NewProState;
            EnableDummyPopups();
            EnableToolActivate();
        }
        private void EnableNetArchiveRestoreMPs()
        { 
            // Checks if the net archive path is written in the registry
            bool enableNetArchiveRestore;
            // Only the existence of the key matters; none of its values are read. Both entries are
            // always enabled or disabled together.
            RegistryKey net = Registry.LocalMachine.OpenSubKey(NetArchiveKey);
            if (net != null)
            {
                net.Close();
                enableNetArchiveRestore = true;
            }
            else
            {
                enableNetArchiveRestore = false;
            }
            EnableModulProc(HMI_MP.ArchiveNet, enableNetArchiveRestore);
            EnableModulProc(HMI_MP.RestoreNet, enableNetArchiveRestore);
        }
        private void EnableDummyPopups()
        {
            // Popups are enabled only outside T2 and ExtT2 and while interpreter 1 is not running.
            // Before the first events the cache holds Unknown and Undefined, so a mode change
            // alone can already enable them.
            bool enablePopups = (currentModeOp != OperationModes.T2) &&
                (currentModeOp != OperationModes.ExtT2) && 
                (currentProState1 != ProStates.Running);

            EnableModulProc(HMI_POPUP_MP.IOPopup, enablePopups);
            EnableModulProc(HMI_POPUP_MP.ReInitPopup, enablePopups);
            EnableModulProc(HMI_POPUP_MP.WorkspacePopup, enablePopups);
            EnableModulProc(HMI_POPUP_MP.IODriverPopup, enablePopups);
        }
        private void EnableToolActivate()
        {
            // The button stays disabled while running and also while the state is still Undefined,
            // that is, until the first program-state event arrives.
            bool enable = (currentProState1 != ProStates.Running) && (currentProState1 != ProStates.Undefined);
            krcModel.Commands.EnableButton(this,
                new BelneVel.KRCModel.Commands.EnableButtonEventArgs("miShowToolActivate", enable));
        }

        private void EnableModulProc(HMI_MP ProcID, bool bEnable)
        {
            // The enum value is narrowed to short and sent with the module name "HMI".
            krcModel.Commands.EnableModulProc(this, new EnableModulProcEventArgs("HMI", (short)ProcID, bEnable));
        }
        private void EnableModulProc(HMI_POPUP_MP ProcID, bool bEnable)
        {
            krcModel.Commands.EnableModulProc(this, new EnableModulProcEventArgs("HMI", (short)ProcID, bEnable));
            // The popup overload also closes any open popup menus, so an entry that was just
            // disabled is not left visible.
            krcModel.Commands.ClosePopUpMenus();
        }
        private void CheckModulProc(HMI_MP ProcID, bool bChecked)
        {
            krcModel.Commands.CheckModulProc(this, new CheckModulProcEventArgs("HMI", (short)ProcID, bChecked));
        }

        internal const string NetArchiveKey = @"SOFTWARE\LANDALIA Roboter GmbH\Cross3\Manager\Archive\Path\Net";
        private IKRCModel krcModel;
        private IRobot robot;
        private OperationModes currentModeOp = OperationModes.Unknown;
        private ProStates currentProState1 = ProStates.Undefined;
    }
}
