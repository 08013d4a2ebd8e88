/*
 * Runs AssemblyTest.Dispose as a guarded step, so a failure while unloading is reported through
 * TryOneAssembly.Do like any other per-assembly error.
 */
using JetBrains.BuildServer.CommonLoggers.Messages;
using JetBrains.TeamCity.NUnitCommon.Arguments;

namespace JetBrains.TeamCity.NUnitLauncher
{
  public class DisposeOneAssembly : TryOneAssemblyTest
  {
    public DisposeOneAssembly(ITextMessage message, IBuildStatusServiceMessage errorReporter, ITestRunArguments testRunArguments, AssemblyTest disposable)
      : base(message, errorReporter, testRunArguments, disposable)
    {
    }

    protected override int Action(AssemblyTest test)
    {
      test.Dispose();
      // Always returns 0: disposing never adds to the failed count.
      return 0;
    }
  }
}
