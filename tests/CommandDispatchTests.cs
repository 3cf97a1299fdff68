using BelneVel.HMI;
using BelneVel.KRCModel.Commands;
using BelneVel.KRCModel.CrossKrc;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelneVel.HMI.Tests
{
	public class CommandDispatchTests
	{
		[Fact]
		public void HmiCommandsAreReachedThroughInvokeUnderBothNames()
		{
			DorraToForm form = new DorraToForm();
			ICommands commands = form.commands;
			CrossLogCommands.SetLogOption(true);

			commands.Invoke(new ModulProcIdentifyer("HMI", (short)HMI_MP.CrossLogOn, "OFF"));
			Assert.False(CrossLogCommands.Logging);
			commands.Invoke(new ModulProcIdentifyer("rahmen", (short)HMI_MP.CrossLogOn, "on"));
			Assert.True(CrossLogCommands.Logging);
		}
	}
}
