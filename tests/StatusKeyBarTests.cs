/*
 * Tests drive the HMI's status key bars through pendant key presses and direct property changes,
 * then check the right bar's six-key layout, the robot's jog mode and state that is linked between
 * keys. Each test builds a fresh Hmi. Press sends one full key stroke through the form's key
 * filter. Mode moves the mode key there. Hmi.Robot is static, so a test that changes its pendant
 * restores it in a finally block.
 */
using System.Linq;
using System.Windows.Forms;
using BelneVel.AxControls;
using BelneVel.AxMoveStatKeyLib;
using BelneVel.AxParaStatKeyLib;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Commands;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Kcp;
using BelneVel.TechPackageServices;
using BelneVel.VarStatKey;
using Xunit;

namespace BelneVel.HMI.Tests
{
	public class StatusKeyBarTests
	{
		private static void Press(Hmi hmi, KcpKeys key)
		{
			// The second argument false delivers the press and true the release, as the safety
			// switch test shows, so both calls together make one keystroke.
			hmi.Form.kcpKeyFilter.Press(key, false);
			hmi.Form.kcpKeyFilter.Press(key, true);
		}

		private static string[] Layout(Hmi hmi)
		{
			// Returns the names of right keys 0 to 5 in bar order, for comparing with a row of the
			// layout theory.
			return Enumerable.Range(0, 6).Select(i => hmi.RightKey(i).Name).ToArray();
		}

		/// <summary>Steps the mode key to a mode, as its pendant key does.</summary>
		private static void Mode(Hmi hmi, MoveKeyModes mode)
		{
			// The state is set one below the wanted mode, so the HmiKey6 press that follows steps
			// it onto that mode.
			hmi.LeftKey<AxModeStatKey>("ModeStatKey").State = (short)(mode - 1);
			Press(hmi, KcpKeys.HmiKey6);
		}

		// The mode key sets the right bar's layout and the robot's jog mode.
		[Fact]
		public void ModeKeySetsTheRightBarAndTheJogMode()
		{
			Hmi hmi = new Hmi();

			Mode(hmi, MoveKeyModes.JOGGING_EMPTYKEYS);

			Assert.Equal("IncStatKey", hmi.RightKey(2).Name);
			Assert.Equal(ManualJogModes.JOGGING_EMPTYKEYS, Hmi.Robot.ManualJogMode);
		}

		[Fact]
		public void MovingShowsMoveKeysOnlyWhileAxesAreMapped()
		{
			Hmi hmi = new Hmi();
			Mode(hmi, MoveKeyModes.MOVING);
			Assert.Equal("MoveStatKey5", hmi.RightKey(5).Name);
			Assert.Equal(ManualJogModes.MOVING, Hmi.Robot.ManualJogMode);

			// Mapping an external axis and hiding the parameter keys are expected to leave the
			// move-key layout: slot 1 shows the external axis key again and jogging drops to
			// JOGGING_NOKEYS.
			hmi.Form.rightStatusKeyBar.externalAxisStatkey.State = 1;
			hmi.Form.leftStatusKeyBar.ParamKeysVisible = false;

			Assert.Equal("EAxisStatkey", hmi.RightKey(1).Name);
			Assert.Equal(ManualJogModes.JOGGING_NOKEYS, Hmi.Robot.ManualJogMode);
		}

		[Fact]
		public void ParamKeysNeedVisibleParameterKeysAndOnlineOptimizationDisablesOverride()
		{
			Hmi hmi = new Hmi();
			Mode(hmi, MoveKeyModes.PARAMKEYS);
			// In PARAMKEYS mode with parameter keys hidden, the right bar shows placeholder
			// buttons and jogging is disabled.
			Assert.Equal("DummyButton1", hmi.RightKey(1).Name);
			Assert.Equal(ManualJogModes.DISABLED, Hmi.Robot.ManualJogMode);

			hmi.Form.leftStatusKeyBar.ParamKeysVisible = true;
			Assert.Equal("ParamStatKey0", hmi.RightKey(1).Name);
			Assert.True(hmi.RightKey(0).Enabled);

			((TechPackageManager)hmi.Form.model.GetService(typeof(ITechPackageManager))).OnlineOptimization = true;
			Assert.False(hmi.RightKey(0).Enabled);
		}

		[Fact]
		public void LeftPendantKeysStepTheirKeysOnlyWhileTheBarIsEnabled()
		{
			Hmi hmi = new Hmi();
			AxStepStatKey step = hmi.LeftKey<AxStepStatKey>("StepStatKey");

			Press(hmi, KcpKeys.HmiKey7);
			Press(hmi, KcpKeys.HmiKey9);
			hmi.Form.leftStatusKeyBar.Enabled = false;
			// The bar is disabled here, so this second HmiKey7 press must be ignored and the step
			// key stays at 1 rather than 2.
			Press(hmi, KcpKeys.HmiKey7);

			Assert.Equal(1, step.State);
			Assert.Equal(1, hmi.Form.leftStatusKeyBar.UserStatKeyBar.Keys[1].State);
		}

		[Fact]
		public void SafetySwitchReachesModeKeyAndUserKeys()
		{
			Hmi hmi = new Hmi();

			hmi.Form.kcpKeyFilter.Press(KcpKeys.SafetySwitch, false);
			Assert.True(hmi.LeftKey<AxModeStatKey>("ModeStatKey").SafetySwitch);
			Assert.True(hmi.Form.leftStatusKeyBar.UserStatKeyBar.SafetySwitch);
			hmi.Form.kcpKeyFilter.Press(KcpKeys.SafetySwitch, true);
			Assert.False(hmi.Form.leftStatusKeyBar.UserStatKeyBar.SafetySwitch);
		}

		[Fact]
		public void IncrementAxisAndCoordinateKeysAreLinked()
		{
			Hmi hmi = new Hmi();
			AxModeStatKey mode = hmi.LeftKey<AxModeStatKey>("ModeStatKey");
			RightStatusKeyBar right = hmi.Form.rightStatusKeyBar;

			// Selecting increment state 4 on the mode key must reach the right bar; pressing K_G6
			// in a jogging-with-keys layout then brings 5 back to the mode key.
			mode.SelectIncState(4);
			Assert.Equal(4, right.IncrementState);
			Mode(hmi, MoveKeyModes.JOGGING_EMPTYKEYS);
			Press(hmi, KcpKeys.K_G6);
			Assert.Equal(5, mode.IncState);

			// Pressing the external axis key copies the right bar's move key values into the mode
			// key's mappings; K_G7 and K_G8 then switch Cartesian off and on.
			right.externalAxisStatkey.DoKeyDown(true);
			Assert.Equal(right.MoveKeyValues, mode.MoveKeyMappings);
			Press(hmi, KcpKeys.K_G7);
			Assert.False(((AxEAxisStatKey)right.externalAxisStatkey).Cartesian);
			Press(hmi, KcpKeys.K_G8);
			Assert.True(((AxEAxisStatKey)right.externalAxisStatkey).Cartesian);
		}

		// With the pendant connected, contrast and brightness keys set the pendant's values.
		[Fact]
		public void PendantKeysSetContrastAndBrightnessWhileThePendantIsConnected()
		{
			// The pendant belongs to the static robot and so outlives this test, which is why
			// Connected is reset in finally.
			KcpImpl kcp = (KcpImpl)Hmi.Robot.Kcp;
			kcp.Connected = true;
			try
			{
				Hmi hmi = new Hmi();
				Assert.IsType<VarRangeStatKey>(hmi.RightKey(3));

				// Two K_G8 presses and one K_G7 press are expected to leave contrast at 1, and one
				// K_G10 press to leave brightness at 1.
				Press(hmi, KcpKeys.K_G8);
				Press(hmi, KcpKeys.K_G8);
				Press(hmi, KcpKeys.K_G7);
				Press(hmi, KcpKeys.K_G10);

				Assert.Equal(1, kcp.Contrast);
				Assert.Equal(1, kcp.Brightness);
			}
			finally
			{
				kcp.Connected = false;
			}
		}

		/// <summary>
		/// Each row lists the six names expected in slots 0 to 5; only ParamKeysOnlineOpt expects
		/// slot 0 to be disabled.
		/// </summary>
		[Theory]
		[InlineData((int)RightSKBType.JoggingDisabled, "OvProStatKey DummyButton1 DummyButton2 DummyButton3 DummyButton4 ParamStatKey4")]
		[InlineData((int)RightSKBType.JoggingEnabled, "OvProStatKey EAxisStatkey DomStatKey CoordStatKey OvJogStatKey ParamStatKey4")]
		[InlineData((int)RightSKBType.JoggingEnabledKeys, "OvProStatKey EAxisStatkey IncStatKey CoordStatKey OvJogStatKey ParamStatKey4")]
		[InlineData((int)RightSKBType.MoveStatKeys, "MoveStatKey0 MoveStatKey1 MoveStatKey2 MoveStatKey3 MoveStatKey4 MoveStatKey5")]
		[InlineData((int)RightSKBType.ParamKeys, "OvProStatKey ParamStatKey0 ParamStatKey1 ParamStatKey2 ParamStatKey3 ParamStatKey4")]
		[InlineData((int)RightSKBType.ParamKeysOnlineOpt, "OvProStatKey ParamStatKey0 ParamStatKey1 ParamStatKey2 ParamStatKey3 ParamStatKey4")]
		public void RightBarLayoutsPerType(int type, string keys)
		{
			Hmi hmi = new Hmi();
			// Starting from MoveStatKeys gives every row a known earlier layout; for the
			// MoveStatKeys row the second call repeats the same type.
			hmi.Form.rightStatusKeyBar.SetStatKeyBar(RightSKBType.MoveStatKeys);

			hmi.Form.rightStatusKeyBar.SetStatKeyBar((RightSKBType)type);

			Assert.Equal(keys.Split(' '), Layout(hmi));
			Assert.Equal(type != (int)RightSKBType.ParamKeysOnlineOpt, hmi.RightKey(0).Enabled);
		}

		[Fact]
		public void ParameterKeyBarWorksBothWays()
		{
			Hmi hmi = new Hmi();
			ParamKeyBar bar = new ParamKeyBar();
			// Bar index 1 is expected to appear on the right bar as ParamStatKey1.
			ParamKeyButton button = bar[1] = new ParamKeyButton(1);
			button.Text = "Vel";
			button.Value = "10";
			button.Enabled = true;
			int increment = 0;
			button.IncParam += (s, e) => increment += e.Increment;

			hmi.Commands.SetParamKeyBar(this, new ParamKeyBarEventArgs(bar));
			AxParaStatKey key = (AxParaStatKey)hmi.Form.rightStatusKeyBar.Controls.Find("ParamStatKey1", true)[0];
			Assert.Equal("Vel", key.Text);
			Assert.Equal("10", key.Value);
			Assert.True(key.Enabled);
			Assert.True(hmi.Form.leftStatusKeyBar.ParamKeysVisible);

			// A key-down with false must raise IncParam with an increment of -1. Later edits to
			// the button must reach the key, and disabling the only enabled button hides the
			// parameter keys on the left bar.
			key.DoKeyDown(false);
			button.Value = "9";
			button.Enabled = false;

			Assert.Equal(-1, increment);
			Assert.Equal("9", key.Value);
			Assert.False(key.Enabled);
			Assert.False(hmi.Form.leftStatusKeyBar.ParamKeysVisible);
		}

		// Language and user mode changes reach every bar.
		[Fact]
		public void LanguageAndUserModeReachEveryBar()
		{
			Hmi hmi = new Hmi();
			SoftKeyButton[] expert = { new SoftKeyButton("Expert", new ModulProcIdentifyer("HMI", 53), 7) };
			hmi.Commands.SetSoftKeyBar(hmi.Form.windowLayouter.CurrentDisplay, new SoftKeyBarEventArgs(new SoftKeyBar(expert)));
			// At the starting user mode the soft key bar is empty; after the user mode becomes 7,
			// the Expert button appears.
			Assert.Empty(hmi.Form.softKeyBar.Controls);
			// The help entry is overwritten so that only RefreshLangDB can bring back the text
			// "Help".
			Hmi.Entry(hmi.Form.menuBar, "miHelp").Text = "old";

			hmi.Form.model.UserMode = 7;
			hmi.Form.model.Language.RefreshLangDB();

			Assert.Equal("Help", Hmi.Entry(hmi.Form.menuBar, "miHelp").Text);
			Assert.Equal("Expert", hmi.Form.softKeyBar.Controls[0].Text);
			Assert.Equal(7, ((StatKey)hmi.Form.rightStatusKeyBar.overrideProgramStatKey).UserMode);
			Assert.Equal(7, hmi.LeftKey<AxModeStatKey>("ModeStatKey").UserMode);
			Assert.Equal(7, hmi.Form.leftStatusKeyBar.UserStatKeyBar.UserMode);
			hmi.Form.model.UserMode = 0;
		}
	}
}
