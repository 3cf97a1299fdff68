/*
 * Builds a right-hand bar of six stacked panel slots and puts one status key in each slot
 * according to a layout chosen with SetStatKeyBar. Every key is created once in
 * InitializeComponent and then moved between slots; keys that are not in a slot stay alive in
 * their fields. KCP keys G1–G12 reach the control in slot ea.Index-1. The parameter keys mirror
 * the current ParamKeyBar: button changes are copied onto the keys, and key clicks and increments
 * go back to the matching button. Axis and increment state changes are pushed to the left bar
 * through s_leftStatusKeyBar.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using BelneVel.KRCModel;
using BelneVel.KRCModel.Commands;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Kcp;
using BelneVel.KCPKeyHandling;
using BelneVel.KCPKeyHandling.KCPFilter;
using BelneVel.AxControls;
using BelneVel.VarStatKey;

namespace BelneVel.HMI
{
	/// <summary>
	/// Summary description for RightStatusKeyBar.
	/// </summary>
	public class RightStatusKeyBar : StatusKeyBar
	{
		//===================================================================
		// Fields
		//===================================================================
		private const int relGap	= 5;

		/// <summary>
		/// Six slots, top to bottom. After SetStatKeyBar each slot holds exactly one control, and
		/// the KCP handlers read it as Controls[0].
		/// </summary>
		private System.Windows.Forms.Panel[]	buttonPanels;
		internal BelneVel.AxControls.IOverrideKey	overrideProgramStatKey;
		internal BelneVel.AxControls.IOverrideKey	overrideJoggingStatKey;
		internal BelneVel.AxControls.IEAxisKey	externalAxisStatkey;
		private BelneVel.AxControls.IStatusKey	incrementStatKey;
		private BelneVel.AxControls.IStatusKey	coordinatesStatKey;
		private BelneVel.AxControls.IStatusKey 	dominateStatKey;
		private BelneVel.VarStatKey.VarRangeStatKey	kcpContrastStatKey;
		private BelneVel.VarStatKey.VarRangeStatKey	kcpBrightnessStatKey;
		private BelneVel.AxControls.IParameterKey[]	parameterStatKeys;
		private BelneVel.AxControls.IMoveKey[]		movementStatKeys;
		private System.Windows.Forms.Button[]	dummyButtons;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList imageList;
		//===================================================================
		// Construction, Destruction, Initialisation
		//===================================================================
		internal RightStatusKeyBar()
		{
			// Publishes this instance through the shared static field before any child controls
			// exist.
			s_rightStatusKeyBar	= this;
			InitializeComponent();
		}

		protected internal override void SetModel(IKRCModel model)
		{
			// The contrast and brightness handlers are attached after the layout is built, and
			// Dispose detaches them again.
			SetStatKeyBar(RightSKBType.JoggingDisabled);

			kcpContrastStatKey	.SetModel (model);
			kcpBrightnessStatKey.SetModel (model);

			kcpContrastStatKey	.ValueChanged	+= new System.EventHandler(this.OnContrastValueChanged);
			kcpBrightnessStatKey.ValueChanged	+= new System.EventHandler(this.OnBrightnessValueChanged);
		}

		/// <summary>
		/// Creates every key once. Movement keys get KeyIndex 1–6. Parameter keys get TabIndex
		/// equal to their array position (0–4), and OnIncParam and the OnStatKey handlers use that
		/// TabIndex as the ParamKeyBar index, so the two must stay equal.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonPanels		= new System.Windows.Forms.Panel[6];
			this.dummyButtons		= new System.Windows.Forms.Button[6];
			this.movementStatKeys	= 
				new BelneVel.AxMoveStatKeyLib.AxMoveStatKey[6] { 
				new BelneVel.AxMoveStatKeyLib.AxMoveStatKey(),
				new BelneVel.AxMoveStatKeyLib.AxMoveStatKey(),
				new BelneVel.AxMoveStatKeyLib.AxMoveStatKey(),
				new BelneVel.AxMoveStatKeyLib.AxMoveStatKey(),
				new BelneVel.AxMoveStatKeyLib.AxMoveStatKey(),
				new BelneVel.AxMoveStatKeyLib.AxMoveStatKey(),
			};
			this.parameterStatKeys	= new BelneVel.AxParaStatKeyLib.AxParaStatKey[5] {
				new BelneVel.AxParaStatKeyLib.AxParaStatKey(),
				new BelneVel.AxParaStatKeyLib.AxParaStatKey(),
				new BelneVel.AxParaStatKeyLib.AxParaStatKey(),
				new BelneVel.AxParaStatKeyLib.AxParaStatKey(),
				new BelneVel.AxParaStatKeyLib.AxParaStatKey(),
			};

			this.kcpContrastStatKey	=	new BelneVel.VarStatKey.VarRangeStatKey();
			this.kcpBrightnessStatKey=	new BelneVel.VarStatKey.VarRangeStatKey();

			this.overrideProgramStatKey	= new BelneVel.AxMoveStatKeyLib.AxOvProStatKey();
			this.externalAxisStatkey	= new BelneVel.AxMoveStatKeyLib.AxEAxisStatKey();
			this.incrementStatKey		= new BelneVel.AxMoveStatKeyLib.AxIncStatKey();
			this.coordinatesStatKey		= new BelneVel.AxMoveStatKeyLib.AxCoordStatKey();
			this.overrideJoggingStatKey	= new BelneVel.AxMoveStatKeyLib.AxOvJogStatKey();
			this.dominateStatKey		= new BelneVel.AxMoveStatKeyLib.AxDomStatKey();
			// 
			// imageList
			// 
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RightStatusKeyBar));
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageList.ImageSize = new System.Drawing.Size(32, 32);
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// RightStatusKeyBar
			// 

			this.Name		= "RightStatusKeyBar";

			for (int i=0; i<this.buttonPanels.Length; i++)
			{
				this.buttonPanels[i]				= new System.Windows.Forms.Panel();
				this.buttonPanels[i].Anchor			= (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
				this.buttonPanels[i].TabIndex		= i;
				this.buttonPanels[i].TabStop		= false;
				this.buttonPanels[i].Name			= "ButtonPanel"+i.ToString();
			}
			this.Controls.AddRange(this.buttonPanels);
			this.Size = new System.Drawing.Size(STATKEYBARWIDTH, 208);

			for (int i=0; i<this.dummyButtons.Length; i++)
			{
				this.dummyButtons[i]				= new System.Windows.Forms.Button();
				this.dummyButtons[i].Enabled		= false;
				this.dummyButtons[i].Dock 			= System.Windows.Forms.DockStyle.Fill;
				this.dummyButtons[i].TabIndex		= i;
				this.dummyButtons[i].TabStop		= false;
				this.dummyButtons[i].Name			= "DummyButton"+i.ToString();
			}
			this.Controls.AddRange(this.dummyButtons);

			for (int i=0; i<this.movementStatKeys.Length; i++)
			{
				((System.ComponentModel.ISupportInitialize)(this.movementStatKeys[i])).BeginInit();
				((Control)this.movementStatKeys[i]).Dock 				= System.Windows.Forms.DockStyle.Fill;
				((Control)this.movementStatKeys[i]).TabIndex 			= i;
				((Control)this.movementStatKeys[i]).TabStop 			= false;
				((Control)this.movementStatKeys[i]).Name				= "MoveStatKey"+i.ToString();
				((System.ComponentModel.ISupportInitialize)(this.movementStatKeys[i])).EndInit();
				this.Controls.Add((Control)this.movementStatKeys[i]);
				this.movementStatKeys[i].KeyIndex							= (short)(i+1);
			}
			for (int i=0; i<this.parameterStatKeys.Length; i++)
			{
				((System.ComponentModel.ISupportInitialize)(this.parameterStatKeys[i])).BeginInit();
				((Control)this.parameterStatKeys[i]).Dock 				= System.Windows.Forms.DockStyle.Fill;
				((Control)this.parameterStatKeys[i]).TabIndex 			= i;
				((Control)this.parameterStatKeys[i]).TabStop 			= false;
				((Control)this.parameterStatKeys[i]).Name				= "ParamStatKey"+i.ToString();
				((Control)this.parameterStatKeys[i]).Enabled 			= false;
				this.parameterStatKeys[i].Increment						+= new BelneVel.KRCModel.Commands.IncrementEventHandler(this.OnIncParam);
				this.parameterStatKeys[i].KeyClick						+= new BelneVel.KRCModel.Commands.StateKeyEventHandler(this.OnStatKeyClick);
				this.parameterStatKeys[i].KeyDown						+= new BelneVel.KRCModel.Commands.StateKeyEventHandler(this.OnStatKeyDown);
				this.parameterStatKeys[i].KeyUp							+= new BelneVel.KRCModel.Commands.StateKeyEventHandler(this.OnStatKeyUp);
				((System.ComponentModel.ISupportInitialize)(this.parameterStatKeys[i])).EndInit();
			}
			this.Controls.AddRange((Control[])this.parameterStatKeys);
			//
			// kcpContrastStatKey
			//
			this.kcpContrastStatKey.Image							= this.imageList.Images[0];
			this.kcpContrastStatKey.MaxValue						= 15;
			this.kcpContrastStatKey.MinValue						= 1;
			this.kcpContrastStatKey.KernelVar						= "$PHGCONT";
			this.kcpContrastStatKey.Dock							=	System.Windows.Forms.DockStyle.Fill;
			this.Controls.Add(this.kcpContrastStatKey);

			this.kcpBrightnessStatKey.Image							= this.imageList.Images[1];
			this.kcpBrightnessStatKey.MaxValue						= 15;
			this.kcpBrightnessStatKey.MinValue						= 1;
			this.kcpBrightnessStatKey.KernelVar						= "$PHGBRIGHT";
			this.kcpBrightnessStatKey.Dock							=	System.Windows.Forms.DockStyle.Fill;
			this.Controls.Add(this.kcpBrightnessStatKey);
			// 
			// overrideProgramStatKey
			// 
			((System.ComponentModel.ISupportInitialize)(this.overrideProgramStatKey)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.externalAxisStatkey)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.incrementStatKey)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.coordinatesStatKey)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.overrideJoggingStatKey)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dominateStatKey)).BeginInit();

			((Control)this.overrideProgramStatKey).Dock			= System.Windows.Forms.DockStyle.Fill;
			((Control)this.externalAxisStatkey).Dock			= System.Windows.Forms.DockStyle.Fill;
			((Control)this.incrementStatKey).Dock				= System.Windows.Forms.DockStyle.Fill;
			((Control)this.coordinatesStatKey).Dock				= System.Windows.Forms.DockStyle.Fill;
			((Control)this.overrideJoggingStatKey).Dock			= System.Windows.Forms.DockStyle.Fill;
			((Control)this.dominateStatKey).Dock				= System.Windows.Forms.DockStyle.Fill;
				
			((Control)this.overrideProgramStatKey).Name			= "OvProStatKey";
			((Control)this.externalAxisStatkey).Name			= "EAxisStatkey";
			((Control)this.incrementStatKey).Name				= "IncStatKey";
			((Control)this.coordinatesStatKey).Name				= "CoordStatKey";
			((Control)this.overrideJoggingStatKey).Name			= "OvJogStatKey";
			((Control)this.dominateStatKey).Name				= "DomStatKey";

			((System.ComponentModel.ISupportInitialize)(this.overrideProgramStatKey)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.externalAxisStatkey)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.incrementStatKey)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.coordinatesStatKey)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.overrideJoggingStatKey)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dominateStatKey)).EndInit();

			this.Controls.AddRange(new Control[] {	(Control)this.overrideProgramStatKey,
													(Control)this.externalAxisStatkey,
													(Control)this.incrementStatKey,
													(Control)this.coordinatesStatKey,
													(Control)this.overrideJoggingStatKey,
													(Control)this.dominateStatKey });

			this.externalAxisStatkey.StateChanged	+= new BelneVel.AxControls.StateChangedEventHandler(this.OnEAxisStatKeyStateChanged);
			this.coordinatesStatKey.StateChanged	+= new BelneVel.AxControls.StateChangedEventHandler(this.OnCoordStatKeyStateChanged);
			this.incrementStatKey.StateChanged		+= new BelneVel.AxControls.StateChangedEventHandler(this.OnIncStatKeyStateChanged);
		}


		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
		}

		/// <summary>
		/// Ignored while the bar is hidden or disabled. Only G1–G12 are forwarded, and every other
		/// key code falls through the switch unhandled.
		/// </summary>
		internal	void OnKcpKey (object sender, KcpKeyEventArgs ea)
		{
			// Attention: changes in code must also performed in OnKcpKeyUp or OnKcpKeyDown !!!
			if (!Visible || !Enabled)
				return;// no actions to do

			switch (ea.KeyCode)
			{
				case KcpKeys.K_G1:
				case KcpKeys.K_G2:
				case KcpKeys.K_G3:
				case KcpKeys.K_G4:
				case KcpKeys.K_G5:
				case KcpKeys.K_G6:
				case KcpKeys.K_G7:
				case KcpKeys.K_G8:
				case KcpKeys.K_G9:
				case KcpKeys.K_G10:
				case KcpKeys.K_G11:
				case KcpKeys.K_G12:
					if (ea.IsUp)
					{	OnKcpKeyUp(sender, ea);		}
					else
					{	OnKcpKeyDown(sender, ea);		}
					break;
			}
		}

		/// <summary>
		/// ea.Index is 1-based, so Index 1 addresses the top slot buttonPanels[0]. IsPlusKey tells
		/// the key which direction was pressed.
		/// </summary>
		internal	void OnKcpKeyDown(object sender, KcpKeyEventArgs ea)
		{
			// Attention: changes in code must also performed in OnKcpKeyUp  and OnKey !!!
			Control ctrl	= this.buttonPanels[ea.Index-1].Controls[0];
			if (ctrl != null && ctrl.Visible && ctrl.Enabled)
			{
				// IStatusKey is tested before VarRangeStatKey. The disabled dummy buttons already
				// fail the Enabled check above.
				if (ctrl is BelneVel.AxControls.IStatusKey)
					((BelneVel.AxControls.IStatusKey)ctrl).DoKeyDown(ea.IsPlusKey);
				else if (ctrl	is VarRangeStatKey)
					((VarRangeStatKey)ctrl).KeyDown(ea.IsPlusKey);
			}
		}

		internal	void OnKcpKeyUp (object sender, KcpKeyEventArgs ea)
		{
			// Attention: changes in code must also performed in OnKcpKeyDown and OnKey  !!!
			Control ctrl	= this.buttonPanels[ea.Index-1].Controls[0];
			if (ctrl != null && ctrl.Visible && ctrl.Enabled)
			{
				if (ctrl is BelneVel.AxControls.IStatusKey)
					((BelneVel.AxControls.IStatusKey)ctrl).DoKeyUp(ea.IsPlusKey);
				else if (ctrl is VarRangeStatKey)
					((VarRangeStatKey)ctrl).KeyUp(ea.IsPlusKey);
			}
		}

		/// <summary>
		/// The height is fixed and does not depend on the client size.
		/// </summary>
		private int CalcItemHight()
		{
			return STATKEYHEIGHT;
		}

		/// <summary>
		/// Each slot's bottom edge sits at (index+1)/6 of the client height, using integer
		/// division. Example with a client height of 208: 208/6 = 34, so slot 0 ends at 34 and slot
		/// 2 ends at 102. The last slot is placed flush at 208 so the rounding remainder is not
		/// lost.
		/// </summary>
		private int CalcItemPos(int index, int itemHight)
		{
			if (index < buttonPanels.Length-1)
			{ return this.ClientSize.Height / buttonPanels.Length * (index+1) - itemHight; }
			else
			{ return this.ClientSize.Height - itemHight; }
		}

		/// <summary>
		/// A null argument recomputes the layout without raising the base event. The null check on
		/// buttonPanels covers a resize that happens before InitializeComponent has created the
		/// panels.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			if (e != null)
				base.OnResize(e);

			if (this.buttonPanels == null)
			{	return;	}

			int itemHight = this.CalcItemHight();

			for (int i=0; i<this.buttonPanels.Length; i++)
			{
				this.buttonPanels[i].Size		= new Size (this.ClientSize.Width, itemHight);
				this.buttonPanels[i].Location	= new Point(0, this.CalcItemPos(i,itemHight));
			}
		}

		/// <summary>
		/// Hands the external-axis key mappings to the left bar whenever that key's state changes.
		/// </summary>
		private void OnEAxisStatKeyStateChanged(object sender, BelneVel.AxControls.StateChangedEventArgs ea)
		{
			s_leftStatusKeyBar.MoveKeyValues= this.MoveKeyValues;
		}

		private void OnIncStatKeyStateChanged(object sender, BelneVel.AxControls.StateChangedEventArgs ea)
		{
			StatusKeyBar.s_leftStatusKeyBar.IncState= (short)ea.State;
		}

		private bool isCartesian = false;
		/// <summary>
		/// State 3 clears isCartesian and any other state sets it. The flag is also read later by
		/// SetAxisStatKeys.
		/// </summary>
		private void OnCoordStatKeyStateChanged(object sender, BelneVel.AxControls.StateChangedEventArgs ea)
		{
			if (ea.State == 3)
				isCartesian = false;
			else
				isCartesian = true;
			this.externalAxisStatkey.Cartesian = isCartesian;
		}
		internal MoveKeyModes ExternalAxisMode
		{	set {	this.externalAxisStatkey.MoveKeyMode = value;	}	}

		internal short[]	MoveKeyValues
		{	get {	return this.externalAxisStatkey.MoveKeyMappings;	}	}

		internal short		IncrementState
		{
			get	{	return this.incrementStatKey.State;			}
			set	{	this.incrementStatKey.State	= value;			}
		}

		/// <summary>
		/// The last layout applied. Until the first call it holds the enum's default value.
		/// </summary>
		RightSKBType currentRightStatKeyBarType;
		internal void SetStatKeyBar(RightSKBType	skbType)
		{
			// A repeated call with the same type does nothing, so the KCP-connected check in
			// JoggingDisabled is only re-evaluated when the type actually changes.
			if (currentRightStatKeyBarType == skbType)
				return;// expected result is already set

			currentRightStatKeyBarType = skbType;

			this.SuspendLayout();
			try
			{
				for (int i=0; i<this.buttonPanels.Length; i++)
				{
					// The occupant is hidden and then detached. It stays referenced by its field
					// so it can be reused in another layout.
					if (this.buttonPanels[i].Controls.Count > 0)
						this.buttonPanels[i].Controls[0].Hide();
					this.buttonPanels[i].Controls.Clear();
				}

				// Each listed case fills all six slots, which the Show loop after the switch
				// relies on when it reads Controls[0].
				switch (skbType)
				{
					case RightSKBType.JoggingDisabled:
						this.overrideProgramStatKey.Enabled = true;
						this.buttonPanels[0].Controls.Add((Control)this.overrideProgramStatKey);
						this.buttonPanels[1].Controls.Add(this.dummyButtons[1]);
						this.buttonPanels[2].Controls.Add(this.dummyButtons[2]);
						// Contrast and brightness keys appear only if the KCP is connected at the
						// moment of the switch; otherwise disabled dummy buttons fill those slots.
						if (RobotImpl.Instance.Kcp.Connected )
						{
							this.buttonPanels[3].Controls.Add(this.kcpContrastStatKey);
							this.buttonPanels[4].Controls.Add(this.kcpBrightnessStatKey);
						}
						else
						{
							this.buttonPanels[3].Controls.Add(this.dummyButtons[3]);
							this.buttonPanels[4].Controls.Add(this.dummyButtons[4]);
						}
						// The fifth parameter key (index 4) stays in the bottom slot in every
						// jogging layout.
						this.buttonPanels[5].Controls.Add((Control)this.parameterStatKeys[4]);
						break;
					case RightSKBType.JoggingEnabled:
						this.overrideProgramStatKey.Enabled = true;

						this.buttonPanels[0].Controls.Add((Control)this.overrideProgramStatKey);
						this.buttonPanels[1].Controls.Add((Control)this.externalAxisStatkey);
						this.buttonPanels[2].Controls.Add((Control)this.dominateStatKey);
						this.buttonPanels[3].Controls.Add((Control)this.coordinatesStatKey);
						this.buttonPanels[4].Controls.Add((Control)this.overrideJoggingStatKey);
						this.buttonPanels[5].Controls.Add((Control)this.parameterStatKeys[4]);
						break;
					case RightSKBType.JoggingEnabledKeys:
						this.overrideProgramStatKey.Enabled = true;

						this.buttonPanels[0].Controls.Add((Control)this.overrideProgramStatKey);
						this.buttonPanels[1].Controls.Add((Control)this.externalAxisStatkey);
						this.buttonPanels[2].Controls.Add((Control)this.incrementStatKey);
						this.buttonPanels[3].Controls.Add((Control)this.coordinatesStatKey);
						this.buttonPanels[4].Controls.Add((Control)this.overrideJoggingStatKey);
						this.buttonPanels[5].Controls.Add((Control)this.parameterStatKeys[4]);
						break;
					case RightSKBType.MoveStatKeys:
						SetAxisStatKeys(6);
						break;

					case RightSKBType.ParamKeys:
						this.overrideProgramStatKey.Enabled = true;
						this.buttonPanels[0].Controls.Add((Control)this.overrideProgramStatKey);
						// Slot i receives parameter key i-1, so slots 1–5 hold keys 0–4.
						for (int i=1; i<this.buttonPanels.Length; i++)
							this.buttonPanels[i].Controls.Add((Control)this.parameterStatKeys[i-1]);
						break;

					case RightSKBType.ParamKeysOnlineOpt:
						// The override key is still shown in this layout but cannot be used.
						this.overrideProgramStatKey.Enabled = false;
						this.buttonPanels[0].Controls.Add((Control)this.overrideProgramStatKey);
						for (int i=1; i<this.buttonPanels.Length; i++)
							this.buttonPanels[i].Controls.Add((Control)this.parameterStatKeys[i-1]);
						break;
				}
				for (int i=0; i<this.buttonPanels.Length; i++)
				{	this.buttonPanels[i].Controls[0].Show();	}
			}
			finally
			{
				// Runs in finally so layout is never left suspended if filling the slots throws.
				this.ResumeLayout();
			}
		}

		/// <summary>
		/// A mapping entry of 0 disables that movement key. Any other entry becomes the key's Axis,
		/// and the key takes the current Cartesian flag.
		/// </summary>
		private void SetAxisStatKeys(int nStatKeyCount)
		{
			for (int i=0; i<nStatKeyCount; i++)
			{
				this.buttonPanels[i].Controls.Add((Control)this.movementStatKeys[i]);
				this.movementStatKeys[i].Axis	= this.externalAxisStatkey.MoveKeyMappings[i];
				if (externalAxisStatkey.MoveKeyMappings[i] == 0)
				{
					movementStatKeys[i].Enabled = false;
				}
				else
				{
					movementStatKeys[i].Cartesian = isCartesian;
					movementStatKeys[i].Enabled = true;
				}
			}
		}

		/// <summary>
		/// Releases the resources used by the Control.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Removed keys may have no parent, so each one is disposed explicitly rather than
			// through Controls.
			if (disposing)
			{
				kcpContrastStatKey	.ValueChanged	-= new EventHandler(this.OnContrastValueChanged);
				kcpBrightnessStatKey.ValueChanged	-= new EventHandler(this.OnBrightnessValueChanged);

				kcpContrastStatKey	.Dispose();
				kcpBrightnessStatKey.Dispose();

				// keys taken out of the button panels by SetStatKeyBar have no parent left
				foreach(Control key in movementStatKeys)	key.Dispose();
				foreach(Control key in parameterStatKeys)	key.Dispose();
				foreach(Control key in dummyButtons)		key.Dispose();
				foreach(Control key in new object[] { overrideProgramStatKey, overrideJoggingStatKey, externalAxisStatkey, incrementStatKey, coordinatesStatKey, dominateStatKey })
					key.Dispose();
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void OnBrightnessValueChanged(object sender, EventArgs ea)
		{
			// Each value change is written straight to the KCP. The key's range is 1–15.
			RobotImpl.Instance.Kcp.Brightness = kcpBrightnessStatKey.Value;
		}

		private void OnContrastValueChanged(object sender, EventArgs ea)
		{
			RobotImpl.Instance.Kcp.Contrast = kcpContrastStatKey.Value;
		}

		//===================================================================
		// Methods
		//===================================================================
		protected ParamKeyBar currentPKB	= null;
		/// <summary>
		/// Detaches the handlers from the previous bar's five buttons, attaches them to the new
		/// bar's buttons, then copies the initial state. Null buttons are skipped in both passes.
		/// </summary>
		internal	void SetParamKeyBar(object sender, ParamKeyBarEventArgs ea)
		{
			if (this.currentPKB != null)
			{
				for (int i=0; i<5; i++)
				{
					if (this.currentPKB[i] != null)
					{
						this.currentPKB[i].EnabledChanged	-= new EventHandler(this.OnPKBEnabledChanged);
						this.currentPKB[i].TextChanged		-= new EventHandler(this.OnPKBTextChanged);
						this.currentPKB[i].ValueChanged		-= new EventHandler(this.OnPKBValueChanged);
					}
				}
			}

			this.currentPKB	= ea.ParamKeyBar;

			for (int i=0; i<5; i++)
			{
				if (this.currentPKB[i] != null)
				{
					this.currentPKB[i].EnabledChanged	+= new EventHandler(this.OnPKBEnabledChanged);
					this.currentPKB[i].TextChanged		+= new EventHandler(this.OnPKBTextChanged);
					this.currentPKB[i].ValueChanged		+= new EventHandler(this.OnPKBValueChanged);
				}
			}

			InitParamKeys();
		}

		/// <summary>
		/// Only the first four buttons (Index &lt; 4) affect the left bar's parameter keys.
		/// Enabling one shows them at once, while disabling one reruns InitParamKeys to check
		/// whether any of the four is still enabled.
		/// </summary>
		private void OnPKBEnabledChanged(object sender, EventArgs ea)
		{
			ParamKeyButton button	= sender as ParamKeyButton;
			if (button != null)
			{
				this.parameterStatKeys[button.Index].Enabled = button.Enabled;

				if (button.Index < 4)
				{
					if (button.Enabled)
						StatusKeyBar.s_leftStatusKeyBar.ParamKeysVisible= true;
					else
						InitParamKeys();
				}
			}
		}

		private void OnPKBTextChanged(object sender, EventArgs ea)
		{
			ParamKeyButton button	= (ParamKeyButton)sender;
			if (button != null)
			{
				// Button.Index addresses the mirrored key directly, so Index must stay within 0–4.
				this.parameterStatKeys[button.Index].Text = button.Text;
			}
		}

		private void OnPKBValueChanged(object sender, EventArgs ea)
		{
			ParamKeyButton button	= (ParamKeyButton)sender;
			if (button != null)
			{
				this.parameterStatKeys[button.Index].Value = button.Value;
			}
		}

		/// <summary>
		/// Copies text, value and enabled state for all five positions and blanks the positions
		/// that have no button. Only positions 0–3 count toward showing the left bar's parameter
		/// keys.
		/// </summary>
		private void InitParamKeys()
		{
			bool anyEnabled	= false;
			for (int i=0; i<5; i++)
			{
				if (this.currentPKB[i] != null)
				{
					this.parameterStatKeys[i].Text		 = this.currentPKB[i].Text;
					this.parameterStatKeys[i].Value		 = this.currentPKB[i].Value;
					this.parameterStatKeys[i].Enabled	 = this.currentPKB[i].Enabled;

					if (i < 4 && this.currentPKB[i].Enabled)
					{	anyEnabled	= true;				}
				}
				else
				{
					this.parameterStatKeys[i].Text		 = String.Empty;
					this.parameterStatKeys[i].Value		 = String.Empty;
					this.parameterStatKeys[i].Enabled	 = false;
				}
			}
			StatusKeyBar.s_leftStatusKeyBar.ParamKeysVisible= anyEnabled;
		}

		private void OnIncParam(object sender, IncrementEventArgs ea)
		{
			// Recovers the button index from the key's TabIndex, which InitializeComponent set to
			// the array position.
			short index	= (short) ((BelneVel.AxParaStatKeyLib.AxParaStatKey) sender ).TabIndex;
			this.currentPKB[index].RaiseIncParam(ea);
		}

		private	void	OnStatKeyClick(object sender, StateKeyEventArgs ea)
		{
			short index	= (short) ((BelneVel.AxParaStatKeyLib.AxParaStatKey) sender ).TabIndex;
			this.currentPKB[index].RaiseKeyClick(ea);
		}

		private	void	OnStatKeyUp(object sender, StateKeyEventArgs ea)
		{
			short index	= (short) ((BelneVel.AxParaStatKeyLib.AxParaStatKey) sender ).TabIndex;
			this.currentPKB[index].RaiseKeyUp(ea);
		}

		private	void	OnStatKeyDown(object sender, StateKeyEventArgs ea)
		{
			short index	= (short) ((BelneVel.AxParaStatKeyLib.AxParaStatKey) sender ).TabIndex;
			this.currentPKB[index].RaiseKeyDown(ea);
		}

		/// <summary>
		/// Every key receives the user mode, including keys that are currently not placed in a
		/// slot.
		/// </summary>
		protected override void OnUserModeChanged(short userMode)
		{
			overrideProgramStatKey	.UserMode= userMode;
			externalAxisStatkey		.UserMode= userMode;
			incrementStatKey		.UserMode= userMode;
			coordinatesStatKey		.UserMode= userMode;
			overrideJoggingStatKey	.UserMode= userMode;
			dominateStatKey			.UserMode= userMode;
			foreach(IStatusKey statusKey in parameterStatKeys)
				statusKey				.UserMode= userMode;

			foreach(IMoveKey	statusKey in movementStatKeys)
				statusKey				.UserMode= userMode;
		}
	}
}
