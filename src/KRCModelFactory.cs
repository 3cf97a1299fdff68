/*
 * Builds a model around the given commands implementation, gives the singleton robot that model as
 * its parent before registering it as the IRobot service, and passes the ISynchronizeInvoke to the
 * model; the casts throw InvalidCastException unless RobotImpl.Instance is a RobotImpl.
 */
using BelneVel.KRCModel.Robot;
using System.ComponentModel;

namespace BelneVel.HMI
{
    sealed class KRCModelFactory
    {
        public static KRCModel.IKRCModel CreateModel(CommandsImpl ci, ISynchronizeInvoke syi)
        {
            KRCModel.IKRCModel model = new KRCModel.KRCModelImpl(ci);
		
            KRCModel.Robot.RobotImpl robot = (KRCModel.Robot.RobotImpl)KRCModel.Robot.RobotImpl.Instance;
            robot.Parent = (KRCModel.KRCModelImpl)model;
            model.AddService(typeof(KRCModel.Robot.IRobot), robot);

            KRCModel.KRCModelImpl impl = (KRCModel.KRCModelImpl) model;
            impl.SetSynchronizeInvoke(syi);
            return model;
        }
    }
}
