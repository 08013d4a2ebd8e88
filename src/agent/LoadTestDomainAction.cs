/*
 * Loads the test domain of one AssemblyTest as a guarded step. If loading fails, TryOneAssembly.Do
 * reports the error, and the later Run on that test does nothing because the test was never marked
 * loaded.
 */
using JetBrains.BuildServer.CommonLoggers.Messages;
using JetBrains.TeamCity.NUnitCommon.Arguments;

namespace JetBrains.TeamCity.NUnitLauncher
{
  public class LoadTestDomainAction : TryOneAssemblyTest
  {
    public LoadTestDomainAction(ITextMessage message, IBuildStatusServiceMessage errorReporter, ITestRunArguments testRunArguments, AssemblyTest assembly) : base(message, errorReporter, testRunArguments, assembly)
    {
    }

    protected override int Action(AssemblyTest test)
    {
      test.LoadTestDomain();
      return 0;
    }
  }
}
