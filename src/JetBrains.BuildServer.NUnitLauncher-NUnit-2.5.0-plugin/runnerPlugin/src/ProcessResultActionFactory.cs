/*
 * Container-registered factory that builds a ProcessResultAction for a given assembly test. It
 * passes along the shared message, error reporting, run arguments, formatter and NUnit arguments
 * it received.
 */
using JetBrains.BuildServer.CommonLoggers.Messages;
using JetBrains.Container;
using JetBrains.TeamCity.NUnitCommon.Arguments;
using JetBrains.TeamCity.NUnitCommon.NUnit;

namespace JetBrains.TeamCity.NUnitLauncher
{
  [ComponentImplementation]
  public class ProcessResultActionFactory : ActionFactoryBase
  {
    private readonly IFormatter myFormatter;
    private readonly NUnitArguments myNUnitArgs;

    public ProcessResultActionFactory(ITextMessage message, IBuildStatusServiceMessage errorReporter,
                                      ITestRunArguments testArgs, IFormatter formatter, NUnitArguments nUnitArgs) : base(message, testArgs, errorReporter)
    {
      myFormatter = formatter;
      myNUnitArgs = nUnitArgs;
    }

    #region IActionFactory Members

    /// <summary>
    /// Each call creates a new action; the factory's dependencies are shared among all actions it
    /// creates.
    /// </summary>
    public ProcessResultAction Create(AssemblyTest test)
    {
      return new ProcessResultAction(myMessage, myErrorReporter, myTestArgs, myFormatter, myNUnitArgs, test);
    }

    #endregion
  }
}
