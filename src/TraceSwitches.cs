using System.Diagnostics;

namespace BelneVel.HMI
{
	/// <summary>
	/// The trace switches of the HMI; their levels are set in the config file.
	/// </summary>
	internal sealed class TraceSwitches
	{
		internal static readonly TraceSwitch General = new TraceSwitch("General", "HMI general trace switch");
	}
}
