/*
 * Provides status key bars: a base class holding layout constants, a user-mode value and static
 * references to the left and right bars, and a left bar that stacks a mode key, a step key and a
 * user key bar. Key events arrive through OnKcpKey, are filtered by key code and visibility, and
 * are routed by index to one of the three child controls. When the mode key changes state, or
 * online optimization or parameter-key visibility changes, the left bar chooses the right bar's
 * layout and sets the robot's manual jog mode to match. The safety switch and user mode reach the
 * child controls only when their values change.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using BelneVel.AxControls;
using BelneVel.KRCModel.Robot;
using BelneVel.KCPKeyHandling;

namespace BelneVel.HMI
{
	public class StatusKeyBar : UserControl
	{
		private short userMode = 0;
		protected const int STATKEYHEIGHT = 60;
		protected const int STATKEYBARWIDTH = 40;
		
		/// <summary>
		/// Shared between the bars: the left bar's constructor registers itself here, and its
		/// handlers call through s_rightStatusKeyBar, which must be assigned before any mode key
		/// state change arrives.
		/// </summary>
		protected static LeftStatusKeyBar s_leftStatusKeyBar;
		protected static RightStatusKeyBar s_rightStatusKeyBar;


		public StatusKeyBar() 
		{
			InitializeComponent();
		}

		private void InitializeComponent() 
		{
			// 
			// StatusKeyBar
			// 
			Name = "StatusKeyBar";
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing) 
			{
			}
			base.Dispose( disposing );
		}

		public virtual void NewLanguage()
		{
		}		
		
		public virtual void NewConDB()
		{
		}

		protected virtual void OnUserModeChanged(short userMode)
		{
		}

		protected internal virtual void SetModel(KRCModel.IKRCModel model)
		{
		}

		/// <summary>
		/// Setting the same value again does nothing; only a real change calls OnUserModeChanged,
		/// which derived bars override to pass the mode on.
		/// </summary>
		internal short UserMode
		{
			get	{return userMode;}
			set	
			{
				if (userMode != value)
				{
					userMode = value; 
					OnUserModeChanged(userMode);
				}
			}
		}
	}

	/// <summary>
	/// Summary description for LeftStatusKeyBar.
	/// </summary>
	public class LeftStatusKeyBar : StatusKeyBar
	{	
		private AxControls.IModeKey		modeStatKey;
		private AxControls.IStatusKey	stepStatKey;
		private Control[]				verticalKeys;
		private AxNewUserKeyBar.AxNewUserKeyBar    userStatKeyBar;
        private TechPackageServices.ITechPackageManager techPackManager = null;

        private bool safetySwitch = false;
		private bool mouseMoveEnabled = true;
            
		#region construction

		internal LeftStatusKeyBar() 
		{
            LeftStatusKeyBar.s_leftStatusKeyBar = this;
			InitializeComponent();
			// Index 0 holds the mode key and index 1 the step key; OnResize stacks them in this
			// order.
			verticalKeys = new Control[2];
			modeStatKey = new AxMoveStatKeyLib.AxModeStatKey();
			stepStatKey = new AxMoveStatKeyLib.AxStepStatKey();
			userStatKeyBar = new AxNewUserKeyBar.AxNewUserKeyBar();
			((System.ComponentModel.ISupportInitialize)modeStatKey).BeginInit();
			((System.ComponentModel.ISupportInitialize)stepStatKey).BeginInit();
			((System.ComponentModel.ISupportInitialize)userStatKeyBar).BeginInit();

			verticalKeys[0] = (Control)modeStatKey;
			verticalKeys[1] = (Control)stepStatKey;

			((Control)modeStatKey).Name = "ModeStatKey";
			((Control)stepStatKey).Name = "StepStatKey";

			Controls.AddRange(new Control[] {userStatKeyBar, verticalKeys[0], verticalKeys[1]});
			((System.ComponentModel.ISupportInitialize)userStatKeyBar).EndInit();
			((System.ComponentModel.ISupportInitialize)modeStatKey).EndInit();
			((System.ComponentModel.ISupportInitialize)stepStatKey).EndInit();
			((IStatusKey)modeStatKey).StateChanged += 
				new StateChangedEventHandler(OnModeStatKeyStateChanged);

			// Increment changes are forwarded by OnIncStateChanged to the right bar's
			// IncrementState.
			modeStatKey.IncStateChanged += 
				new IncStateChangedEventHandler(OnIncStateChanged);
		}

		private void InitializeComponent()
		{
		}

		/// <summary>
		/// Looks up the tech-package manager as a service of the model; a failed lookup is traced
		/// and leaves the field null, in which case online optimization never affects the layout.
		/// </summary>
		protected internal override void SetModel(KRCModel.IKRCModel model)
		{
            try
            {
                techPackManager = ((IServiceProvider)model).GetService(typeof(TechPackageServices.ITechPackageManager)) as TechPackageServices.ITechPackageManager;
            }
            catch (System.Exception e)
            {
                if (TraceSwitches.General.TraceError) Trace.Fail("LeftStatusKeyBar.SetModel  failed!", e.Message);
            }

            if (techPackManager != null)
                techPackManager.OnlineOptimizationChanged += new EventHandler(OnOnlineOptimizationChanged);
		}

        private void OnOnlineOptimizationChanged(object sender, EventArgs ea)
        {
            // Null args tell OnModeStatKeyStateChanged to read the current state from the mode key
            // instead.
            OnModeStatKeyStateChanged(this, null);
        }
		
		internal void OnKcpKey(object sender, KCPKeyHandling.KCPFilter.KcpKeyEventArgs ea)
		{
			switch(ea.KeyCode)
			{
				case KRCModel.Robot.Kcp.KcpKeys.HmiKey6 : 
				case KRCModel.Robot.Kcp.KcpKeys.HmiKey7 : 
				case KRCModel.Robot.Kcp.KcpKeys.HmiKey8 : 
				case KRCModel.Robot.Kcp.KcpKeys.HmiKey9 : 
				case KRCModel.Robot.Kcp.KcpKeys.HmiKey10 : 
				case KRCModel.Robot.Kcp.KcpKeys.HmiKey11 : 
					// Presses and releases of HmiKey6 to HmiKey11 are dropped while the bar is
					// hidden or disabled; the safety switch below is tracked either way.
					if (ea.IsUp)
					{
						if (Visible & Enabled)
							OnKcpKeyUp(sender, ea);
					}
					else
					{
						if (Visible & Enabled)
							OnKcpKeyDown(sender, ea);
					}
					break;
				case KRCModel.Robot.Kcp.KcpKeys.SafetySwitch :
					if (ea.IsUp)
					{
						SafetySwitch = false;
					}
					else
					{
						SafetySwitch = true;
					}
					break;
			};
		
		}
				
		internal void OnKcpKeyDown(object sender, KCPKeyHandling.KCPFilter.KcpKeyEventArgs ea)
		{
			// Index 1 goes to the mode key, 2 to the step key and anything else to the user key
			// bar shifted by three, so index 3 becomes user key 0 and index 5 user key 2.
			if (ea.Index == 1)
				((IStatusKey)modeStatKey).DoKeyDown (ea.IsPlusKey);
			else if (ea.Index == 2)
				stepStatKey.DoKeyDown(ea.IsPlusKey);
			else
			{
				userStatKeyBar.DoKeyDown((short)(ea.Index - 3));
			}


		}
				
		internal void OnKcpKeyUp(object sender, KCPKeyHandling.KCPFilter.KcpKeyEventArgs ea)
		{
			if (ea.Index == 1)
				((IStatusKey)modeStatKey).DoKeyUp (ea.IsPlusKey);
			else if (ea.Index == 2)
				stepStatKey.DoKeyUp(ea.IsPlusKey);
			else
			{
				userStatKeyBar.DoKeyUp((short)(ea.Index - 3));
			}
		}

		internal short[] MoveKeyValues
		{
			set	{modeStatKey.MoveKeyMappings = value;}
		}

		internal short IncState
		{
			set	{modeStatKey.IncState = value;}
		}

		protected override void OnResize(EventArgs e)
		{
			// OnResize can be raised before the constructor has built the key array, so it returns
			// early, skipping base.OnResize as well.
			if (verticalKeys == null)
				return;
			base.OnResize (e);
			// The height is split into sixths. For a 600-pixel bar the sixth is 100: the mode key
			// sits at y 40 and the step key at y 140, each 60 tall, and the user bar starts at y
			// 240 with height 400 - 40 = 360, reaching the bottom at 600.
			int height = (Size.Height / 6);
			for (int i = 0; i < 2; i++)
			{
				int currHeight = height * (i + 1) - STATKEYHEIGHT;
				verticalKeys[i].Location = new	Point (0, currHeight);
				verticalKeys[i].Size	= new Size (Size.Width, STATKEYHEIGHT);
			}
			int currHeightUserKeyBar = height * 3 - STATKEYHEIGHT;
			userStatKeyBar.Location			= new Point (0, currHeightUserKeyBar);
			int statUserKeyHeight			= height * 4 - (height - STATKEYHEIGHT);
			userStatKeyBar.Size  			= new Size  (Size.Width, statUserKeyHeight);
		}

		#endregion

		#region other event handling routines
		
		private void OnModeStatKeyStateChanged(object sender, StateChangedEventArgs ea)
		{
			BelneVel.AxControls.MoveKeyModes msk;
			// Null args mean a re-evaluation requested by the online-optimization handler or by
			// ParamKeysVisible, so the state is read from the mode key itself.
			if (ea != null)
			{
                msk = (MoveKeyModes)ea.State;
			}
            else
            {
                msk = (MoveKeyModes)((IStatusKey)modeStatKey).State;
            }
            // The right bar is told the mode first, and its move key values are copied back into
            // the mode key's mappings before a layout is chosen.
            s_rightStatusKeyBar.ExternalAxisMode = msk; 

			modeStatKey.MoveKeyMappings = 
                s_rightStatusKeyBar.MoveKeyValues;		    

			// With online optimization active and parameter keys visible, this layout wins and the
			// jog mode is left as it was, because the switch below is skipped.
			if (techPackManager != null && techPackManager.OnlineOptimization && ParamKeysVisible)
			{
				s_rightStatusKeyBar.SetStatKeyBar(RightSKBType.ParamKeysOnlineOpt);
			}
            else
			switch(msk)
			{
				case (MoveKeyModes.PARAMKEYS):
				case (MoveKeyModes.MULTIAXIS): 
					// Without visible parameter keys the right bar shows jogging as disabled; in
					// both cases manual jogging is turned off.
					if (ParamKeysVisible)
						s_rightStatusKeyBar.SetStatKeyBar(RightSKBType.ParamKeys); 
					else
						s_rightStatusKeyBar.SetStatKeyBar(RightSKBType.JoggingDisabled); 
					RobotImpl.Instance.ManualJogMode = ManualJogModes.DISABLED;
					break;
				case (MoveKeyModes.JOGGING_EMPTYKEYS):
					s_rightStatusKeyBar.SetStatKeyBar(RightSKBType.JoggingEnabledKeys); 
					RobotImpl.Instance.ManualJogMode = ManualJogModes.JOGGING_EMPTYKEYS;
					break;
				case (MoveKeyModes.JOGGING_NOKEYS):
					s_rightStatusKeyBar.SetStatKeyBar(RightSKBType.JoggingEnabled); 
					RobotImpl.Instance.ManualJogMode = ManualJogModes.JOGGING_NOKEYS;
					break;
				case (MoveKeyModes.JOGGING_MOVEKEYS):
					s_rightStatusKeyBar.SetStatKeyBar(RightSKBType.MoveStatKeys); 
					RobotImpl.Instance.ManualJogMode = ManualJogModes.JOGGING_EMPTYKEYS;
					break;
				case (MoveKeyModes.MOVING):
					// Only the first six move key values are checked; the first nonzero one
					// selects the move keys layout and MOVING and returns at once, while all zeros
					// fall back to plain jogging without keys.
					for (int i=0; i < 6; i++)
					{
						if (s_rightStatusKeyBar.MoveKeyValues[i] != 0) 
						{
							s_rightStatusKeyBar.SetStatKeyBar(RightSKBType.MoveStatKeys);
							RobotImpl.Instance.ManualJogMode = ManualJogModes.MOVING;
							return;
						}            
					}
					RobotImpl.Instance.ManualJogMode = ManualJogModes.JOGGING_NOKEYS;
					s_rightStatusKeyBar.SetStatKeyBar(RightSKBType.JoggingEnabled);
					break;
				case (MoveKeyModes.MULTIAXIS_TRANSCUBE):
					s_rightStatusKeyBar.SetStatKeyBar(RightSKBType.ParamKeys); 
					RobotImpl.Instance.ManualJogMode = ManualJogModes.JOGGING_EMPTYKEYS;
					break;
				case (MoveKeyModes.JOGGING_PARAMKEYS):
					s_rightStatusKeyBar.SetStatKeyBar(RightSKBType.ParamKeys); 
					RobotImpl.Instance.ManualJogMode = ManualJogModes.JOGGING_NOKEYS;
					break;
				case (MoveKeyModes.ROBEXPERT_MOTION):
					s_rightStatusKeyBar.SetStatKeyBar(RightSKBType.ParamKeys); 
					RobotImpl.Instance.ManualJogMode = ManualJogModes.DISABLED;
					break;

			}
		}
		
		private void OnIncStateChanged(object sender, IncStateChangedEventArgs ea)
		{
			s_rightStatusKeyBar.IncrementState = ea.State;
		}
		#endregion

		#region properties
		public AxNewUserKeyBar.AxNewUserKeyBar UserStatKeyBar
		{
			get 
			{
				return userStatKeyBar;
			}
		}
		#endregion


		protected override void Dispose( bool disposing )
		{
			if (disposing) 
			{
			}
			base.Dispose( disposing );
		}

		internal bool ParamKeysVisible
		{
			get
			{
				return modeStatKey.UserKeys;
			}
			set	
			{
				// The getter reads modeStatKey without a null check; the setter stores the flag on
				// the mode key and then recomputes the right bar layout, since that layout depends
				// on it.
				if (modeStatKey != null)
				{
					modeStatKey.UserKeys = value;
					OnModeStatKeyStateChanged(this, null);
				}
			}
		}

		internal bool SafetySwitch
		{
			get
			{
				return safetySwitch;
			}
			set
			{
				// Only a real change is forwarded, to the user key bar and the mode key.
				if (safetySwitch != value)
				{
					safetySwitch = value;
					OnSafetySwitchChanged();
				}
			}
		}


		private void OnSafetySwitchChanged()
		{
            userStatKeyBar.SafetySwitchChanged(SafetySwitch);
            modeStatKey.SafetySwitch = SafetySwitch;
		}

		internal bool MouseMoveEnabled
		{
			get
			{
				return mouseMoveEnabled;
			}
			set
			{
				// Unlike SafetySwitch, this pushes the value to the mode key on every set, even
				// when it is unchanged.
				mouseMoveEnabled = value;
				modeStatKey.MouseMove = mouseMoveEnabled;
			}
		}

		public override void NewLanguage()
		{
			userStatKeyBar.NewLanguage();
		}

		/// <summary>
		/// The same user mode goes to all three child controls.
		/// </summary>
		protected override void OnUserModeChanged(short userMode)
		{
            ((IStatusKey)modeStatKey).UserMode = userMode;
            stepStatKey.UserMode = userMode;
            userStatKeyBar.UserMode = userMode;
		}
	}
}
