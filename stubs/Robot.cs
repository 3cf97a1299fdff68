/*
 * Stand-ins for the devices: the robot of the kernel model (operation mode, interpreters with their
 * program state, manual jog mode, the teach pendant's display), the teach pendant's key filter and
 * actions, the technology package manager and the processor's tick counter. Their state is set
 * through their public members; each setter raises the matching event.
 */
using System;
using System.Diagnostics;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.KRCModel.Robot.Kcp;

namespace BelneVel.KRCModel.Robot
{
	public enum OperationModes { Unknown, T1, T2, Aut, Ext, ExtT2 }
	public enum ManualJogModes { DISABLED, JOGGING_EMPTYKEYS, JOGGING_NOKEYS, MOVING }

	public delegate void ModeOperationChangedEventHandler(object sender, ModeOperationChangedEventArgs e);

	public class ModeOperationChangedEventArgs : EventArgs
	{
		public ModeOperationChangedEventArgs(OperationModes newModeOp) { NewModeOp = newModeOp; }
		public readonly OperationModes NewModeOp;
	}

	public interface IRobot
	{
		event ModeOperationChangedEventHandler ModeOperationChanged;
		Interpreters Interpreters { get; }
		ManualJogModes ManualJogMode { get; set; }
		IKcp Kcp { get; }
	}

	public class RobotImpl : ModelElementImpl, IRobot
	{
		private static RobotImpl instance = new RobotImpl();
		private OperationModes modeOperation;
		private Interpreters interpreters = new Interpreters();
		private KcpImpl kcp = new KcpImpl();

		public static IRobot Instance { get { return instance; } }

		public event ModeOperationChangedEventHandler ModeOperationChanged;

		public OperationModes ModeOperation
		{
			get { return modeOperation; }
			set
			{
				modeOperation = value;
				if (ModeOperationChanged != null) ModeOperationChanged(this, new ModeOperationChangedEventArgs(value));
			}
		}

		public Interpreters Interpreters { get { return interpreters; } }
		public ManualJogModes ManualJogMode { get; set; }
		public IKcp Kcp { get { return kcp; } }
	}
}

namespace BelneVel.KRCModel.Robot.Interpreter
{
	public enum InterpreterTypes { Submit, Program, Editor }
	public enum ProStates { Undefined, Reset, Running, Stopping, Stopped, Breakpoint, Go, Step, Stepping, Cancelling }

	public delegate void ProgramStateChangedEventHandler(object sender, ProgramStateChangedEventArgs e);

	public class ProgramStateChangedEventArgs : EventArgs
	{
		public ProgramStateChangedEventArgs(ProStates newProState) { NewProState = newProState; }
		public readonly ProStates NewProState;
	}

	public class InterpreterImpl
	{
		private ProStates programState;

		public event ProgramStateChangedEventHandler ProgramStateChanged;

		public ProStates ProgramState
		{
			get { return programState; }
			set
			{
				programState = value;
				if (ProgramStateChanged != null) ProgramStateChanged(this, new ProgramStateChangedEventArgs(value));
			}
		}
	}

	/// <summary>The interpreters by number or by type; number 1 is the program interpreter.</summary>
	public class Interpreters
	{
		private InterpreterImpl[] interpreters = { new InterpreterImpl(), new InterpreterImpl(), new InterpreterImpl() };

		public InterpreterImpl this[int number] { get { return interpreters[number]; } }
		public InterpreterImpl this[InterpreterTypes type] { get { return interpreters[(int)type]; } }
	}
}

namespace BelneVel.KRCModel.Robot.Kcp
{
	public enum KcpKeys
	{
		HmiKey6, HmiKey7, HmiKey8, HmiKey9, HmiKey10, HmiKey11, SafetySwitch,
		K_G1, K_G2, K_G3, K_G4, K_G5, K_G6, K_G7, K_G8, K_G9, K_G10, K_G11, K_G12
	}

	public interface IKcp
	{
		bool Connected { get; }
		int Brightness { get; set; }
		int Contrast { get; set; }
	}

	/// <summary>The teach pendant's connection and display settings.</summary>
	public class KcpImpl : IKcp
	{
		public bool Connected { get; set; }
		public int Brightness { get; set; }
		public int Contrast { get; set; }
	}
}

namespace BelneVel.KCPKeyHandling
{
	public enum KCPActions
	{
		BOF_REINIT = 160,
		BOF_EXIT = 161,
		OV_STEP_TOGGLE_01 = 170,
		OV_STEP_TOGGLE_02 = 171
	}
}

namespace BelneVel.KCPKeyHandling.KCPFilter
{
	public delegate void KcpKeyEventHandler(object sender, KcpKeyEventArgs ea);

	/// <summary>A pendant key. HmiKey6-11 are the left keys 1-6; G1-G12 are the minus and plus
	/// halves of the right keys 1-6.</summary>
	public class KcpKeyEventArgs : EventArgs
	{
		public KcpKeyEventArgs(KcpKeys keyCode, bool isUp)
		{
			KeyCode = keyCode;
			IsUp = isUp;
			if (keyCode >= KcpKeys.K_G1)
			{
				int g = keyCode - KcpKeys.K_G1;
				Index = (short)(g / 2 + 1);
				IsPlusKey = g % 2 == 1;
			}
			else
			{
				Index = (short)(keyCode - KcpKeys.HmiKey6 + 1);
				IsPlusKey = true;
			}
		}

		public readonly KcpKeys KeyCode;
		public readonly bool IsUp, IsPlusKey;
		public readonly short Index;
	}

	/// <summary>The teach pendant's keys.</summary>
	public class KcpKeyFilter
	{
		public event KcpKeyEventHandler KcpKey;

		public void Press(KcpKeys key, bool isUp)
		{
			if (KcpKey != null) KcpKey(this, new KcpKeyEventArgs(key, isUp));
		}
	}
}

namespace BelneVel.TechPackageServices
{
	public interface ITechPackageManager
	{
		bool OnlineOptimization { get; }
		event EventHandler OnlineOptimizationChanged;
	}

	public class TechPackageManager : ITechPackageManager
	{
		private bool onlineOptimization;

		public event EventHandler OnlineOptimizationChanged;

		public bool OnlineOptimization
		{
			get { return onlineOptimization; }
			set
			{
				onlineOptimization = value;
				if (OnlineOptimizationChanged != null) OnlineOptimizationChanged(this, EventArgs.Empty);
			}
		}
	}
}

namespace NativePentium
{
	public static class Pentium
	{
		public static UInt64 GetRdts()
		{
			return (UInt64)Stopwatch.GetTimestamp();
		}
	}
}
