/*
 * Base for steps that act on an existing AssemblyTest: the sealed Action passes the stored test to
 * the subclass's overload, and error messages name that test's assembly by its full path.
 */
using JetBrains.BuildServer.CommonLoggers.Messages;
using JetBrains.TeamCity.NUnitCommon;
using JetBrains.TeamCity.NUnitCommon.Arguments;
using JetBrains.TeamCity.Utils;

namespace JetBrains.TeamCity.NUnitLauncher
{
  public abstract class TryOneAssemblyTest : TryOneAssembly
  {
    private readonly AssemblyTest myTest;

    protected TryOneAssemblyTest(ITextMessage message, IBuildStatusServiceMessage errorReporter, ITestRunArguments testRunArguments, AssemblyTest test) 
      : base(errorReporter, message, testRunArguments)
    {
      myTest = test;
    }

    /// <summary>
    /// Sealed, so every subclass has to work through the AssemblyTest overload.
    /// </summary>
    protected sealed override int Action()
    {
      return Action(myTest);
    }

    protected abstract int Action(AssemblyTest test);

    protected override string CurrentAssemblyPath
    {
      get { return FileUtil.FullPath(myTest.AssemblyFile); }
    }
  }
}
