/*
 * Container-registered factory for RunTestAction. It gives every action it creates the same event
 * listener, so all runs report through one listener.
 */
using JetBrains.BuildServer.CommonLoggers.Messages;
using JetBrains.Container;
using JetBrains.TeamCity.NUnitCommon;
using JetBrains.TeamCity.NUnitCommon.Arguments;

namespace JetBrains.TeamCity.NUnitLauncher
{
  [ComponentImplementation]
  public class RunTestActionFactory : ActionFactoryBase
  {
    private readonly NUnitEventListener myListener;

    public RunTestActionFactory(ITextMessage message, IBuildStatusServiceMessage errorReporter, ITestRunArguments testArgs, NUnitEventListener listener) : base(message, testArgs, errorReporter)
    {
      myListener = listener;
    }

    /// <summary>
    /// The ordering strategy and recent-test flag vary per call; everything else is fixed when the
    /// factory is built.
    /// </summary>
    public RunTestAction Create(AssemblyTest test, ITestOrderingStrategy strategy, bool isRecentTestMode)
    {
      return new RunTestAction(myMessage, myErrorReporter, myTestArgs, myListener, test, strategy, isRecentTestMode);
    }
  }
}
