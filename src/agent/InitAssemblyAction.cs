/*
 * Guarded step that creates the AssemblyTest for one assembly file and appends it to a list shared
 * with the caller, which NUnitRunnerBase.ReadTests later turns into its array. TryOneAssembly.Do
 * handles any failure, so an assembly whose test cannot be created is simply left out of the list.
 */
using System.Collections;
using JetBrains.BuildServer.CommonLoggers.Messages;
using JetBrains.TeamCity.NUnitCommon.Arguments;
using JetBrains.TeamCity.NUnitCommon.NUnit;
using JetBrains.TeamCity.Utils;

namespace JetBrains.TeamCity.NUnitLauncher
{
  public class InitAssemblyAction : TryOneAssembly
  {
    private readonly AssemblyTestFactory myFactory;
    private readonly ArrayList myList;
    private readonly string myAssemblyFile;
    private readonly NUnitTestArguments myArgs;

    public InitAssemblyAction(
      ITextMessage message, 
      IBuildStatusServiceMessage errorReporter, 
      ITestRunArguments testRunArguments, 
      NUnitTestArguments args, 
      string assemblyFile, 
      AssemblyTestFactory factory, 
      ArrayList list) : base(errorReporter, message, testRunArguments)
    {
      myArgs = args;
      myAssemblyFile = assemblyFile;
      myFactory = factory;
      myList = list;
    }

    protected override string CurrentAssemblyPath
    {
      // Appears in error messages and in the build status text when creation fails.
      get { return FileUtil.FullPath(myAssemblyFile); }
    }

    protected override int Action()
    {
      AssemblyTest test = myFactory.CreateLoaded(myArgs, myAssemblyFile);
      // The test is appended only if creation threw nothing; 0 is returned because no tests ran.
      myList.Add(test);
      return 0;
    }
  }
}
