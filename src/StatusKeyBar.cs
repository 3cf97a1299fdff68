/*
 * Declares fixed numeric codes used by the HMI: command codes, popup-menu codes and dialog
 * identifiers. Every member has an explicit value, so the numbers stay fixed when members are
 * added. Gaps are left between groups of related codes.
 */
using System.Windows.Forms;
using BelneVel.AxControls;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Kcp;
using BelneVel.KCPKeyHandling;
using BelneVel.KCPKeyHandling.KCPFilter;
using BelneVel.KRCModel.Commands;
namespace BelneVel.HMI
{
	public enum HMI_MP
	{
		StartProcess				= 11,
		StartProcessWOCultureTest	= 12,

		ShowNavigator				= 21,

		ChangeOnlineOpt				= 30,

		ShowCrossWindow				= 50,
		SaveCrossLog				= 51,
		CrossLogOn					= 52,
		ClearCrossLog				= 53,

		ArchiveNet					= 61,
		RestoreNet					= 62,

		BofReinit					= 160,
		BofExit						= 161,

		OvProStepToggel				= 170,
		OvJogStepToggel				= 171,

		ShowPlugIn					= 5000,
		CloseAndAcceptActDisplay	= 5001,
		CloseAndCancelActDisplay	= 5002,
		ApplyActDisplay				= 5003,
		RequestHelp					= 5004

	};
	/// <summary>
	/// Popup-menu codes start at 1001, which keeps them apart from the HMI_MP command codes.
	/// </summary>
	public enum HMI_POPUP_MP
	{
		MenuFile					= 1001,
		MenuEdit					= 1002,
		MenuConfig					= 1003,
		MenuView					= 1004,
		MenuSetup					= 1005,
		MenuCommand					= 1006,
		MenuTechnology				= 1007,
		MenuHelp					= 1008,

		ReInitPopup					= 1034,
		WorkspacePopup				= 1035,
		IODriverPopup				= 1036,

		IOPopup						= 1038
	};
	public enum DialogMessages
	{
		DoYouWantExit				= 100,
		StartProcessWithOtherLanguage=200,
		DoYouWantMinimize			= 300
	}
}
