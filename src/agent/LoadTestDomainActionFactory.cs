/*
 * Creates a LoadTestDomainAction for a given AssemblyTest, passing along the message sink, status
 * reporter and run arguments shared through ActionFactoryBase; NUnitRunnerBase calls it before
 * every run of an assembly.
 */
using JetBrains.BuildServer.CommonLoggers.Messages;
using JetBrains.Container;
using JetBrains.TeamCity.NUnitCommon.Arguments;

namespace JetBrains.TeamCity.NUnitLauncher
{
  [ComponentImplementation]
  public class LoadTestDomainActionFactory : ActionFactoryBase
  {
    public LoadTestDomainActionFactory(ITextMessage message, ITestRunArguments testArgs, IBuildStatusServiceMessage errorReporter) : base(message, testArgs, errorReporter)
    {
    }

    public LoadTestDomainAction Create(AssemblyTest test)
    {
      return new LoadTestDomainAction(myMessage, myErrorReporter, myTestArgs, test);
    }
  }
}
