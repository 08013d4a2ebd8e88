/*
 * Drives the whole NUnit run. ReadTests creates an AssemblyTest for each existing assembly file.
 * RunInternal then runs these tests in one or two phases, loading, running and disposing each
 * assembly through guarded steps whose return values add up to a failure count. When the ordering
 * strategy is not empty, the first phase runs the selected tests in recent-test-first mode and the
 * second runs the rest. Results are processed per assembly after its last run, and
 * HaltOnFailureAtEnd can fail the build once all tests have run.
 */
using System;
using System.Collections;
using System.IO;
using JetBrains.BuildServer.CommonLoggers.Messages;
using JetBrains.Container;
using JetBrains.TeamCity.NUnitCommon;
using JetBrains.TeamCity.NUnitCommon.Arguments;
using JetBrains.TeamCity.NUnitCommon.NUnit;
using JetBrains.TeamCity.Utils;
using NUnit.Core;

namespace JetBrains.TeamCity.NUnitLauncher {
  [ComponentImplementation]
  public class NUnitRunnerBase        
  {
    private readonly ITestOrderingStrategy myStrategy;
    private readonly LoadAssembliesActionFactory myLoadFactory;
    private readonly RunTestActionFactory myRunFactory;
    private readonly ProcessResultActionFactory myResultFactory;
    private readonly LoadTestDomainActionFactory myLoadTestDomainFactory;
    private readonly DisposeOneAssemblyActionFactory myDisposeFactory;
    private readonly ITextMessage myMessage;
    protected readonly NUnitArguments myNUnitArguments;
    private readonly ITestRunArguments myTestRunArguments;
    /// <summary>
    /// Sum of what every TryOneAssembly.Do call returns; a step that crashes adds 1 when
    /// HaltOnError is off.
    /// </summary>
    private int myFailedTestCount;

    public NUnitRunnerBase(ITestRunArguments main, NUnitArguments nunit, ITextMessage message,
      LoadAssembliesActionFactory loadFactory, ITestOrderingStrategy strategy, 
      ProcessResultActionFactory resultFactory, RunTestActionFactory runFactory, 
      DisposeOneAssemblyActionFactory disposeFactory, LoadTestDomainActionFactory loadTestDomainFactory)
    {
      myNUnitArguments = nunit;
      myLoadTestDomainFactory = loadTestDomainFactory;
      myDisposeFactory = disposeFactory;
      myRunFactory = runFactory;
      myResultFactory = resultFactory;
      myStrategy = strategy;
      myLoadFactory = loadFactory;
      myTestRunArguments = main;
      myMessage = message;
    }

    private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(NUnitRunnerBase));

    private delegate bool DRun();

    /// <summary>
    /// Turns any exception into a FAILURE message and a false result; for a BuildException, its own
    /// message is shown first, then its inner exception's formatted text if there is one.
    /// </summary>
    private bool RunUnderTryCatch(DRun runAction)
    {
      try {
        return runAction();
      } catch (BuildException e) {
        myMessage.Message(DateTime.Now, e.Message, Status.FAILURE);
        if (e.InnerException != null)
          myMessage.Message(DateTime.Now, ExceptionFormatter.FormatExceptionWithMessage(e.InnerException), Status.FAILURE);
        return false;
      } catch (Exception e) {
        myMessage.Message(DateTime.Now, ExceptionFormatter.FormatExceptionWithMessage(e), Status.FAILURE);
        return false;
      }
    }

    private void DoTry(TryOneAssembly aTry) {
      myFailedTestCount += aTry.Do();
    }
    public bool Run()
    {
      return RunUnderTryCatch(RunInternal);
    }

    public AssemblyTest[] ReadTests()
    {
      var list = new ArrayList();
      foreach (NUnitTestArguments testArg in myNUnitArguments.Tests)
      {
        foreach (string assemblyFile in testArg.TestAssemblies)
        {
          // A missing file is only warned about and skipped, so the returned array can be shorter
          // than the file list, or even empty.
          if (!File.Exists(assemblyFile))
            myMessage.Message(DateTime.Now, "Assembly file \"" + assemblyFile + "\" does not exist. Assembly is skipped.", Status.WARNING);
          else
            DoTry(myLoadFactory.CreateAction(list, assemblyFile, testArg));
        }
      }
      return (AssemblyTest[])list.ToArray(typeof(AssemblyTest));
    }

    private bool RunInternal()
    {
      AssemblyTest[] arr = ReadTests();
      if (!myStrategy.IsEmpty)
      {
        myMessage.Message(DateTime.Now, "TeamCity Test Reordering. Phase 1: Running selected tests." , Status.NORMAL);
        foreach (AssemblyTest test in arr)
          RunOneAssembly(test, myStrategy, true);
        myMessage.Message(DateTime.Now, "TeamCity Test Reordering. Phase 2: Running the rest of the tests.", Status.NORMAL);
      }
      // Each assembly is loaded again for this pass, because RunOneAssembly disposed it at the end
      // of phase 1.
      ITestOrderingStrategy restStrategy = myStrategy.ForAllOtherTests();
      foreach (AssemblyTest test in arr)
      {
        RunOneAssembly(test, restStrategy, false);
        // Results are processed once per assembly, after its final phase, so the merged
        // TestResults includes every phase.
        DoTry(myResultFactory.Create(test));
      }
      // Checked only after all assemblies have run; e.g. 3 failures throw "3 Test(s) failed.",
      // which RunUnderTryCatch reports as a FAILURE message before returning false.
      if (myFailedTestCount > 0 && myTestRunArguments.HaltOnFailureAtEnd)
        throw new BuildException(string.Format("{0} Test(s) failed.", myFailedTestCount));

      return true;
    }

    private void RunOneAssembly(AssemblyTest test, ITestOrderingStrategy strategy, bool isRecentTestMode) {
      // Each step is guarded separately, so a failed load still reaches the dispose step, and the
      // run step does nothing on an unloaded test.
      DoTry(myLoadTestDomainFactory.Create(test));
      DoTry(myRunFactory.Create(test, strategy, isRecentTestMode));
      DoTry(myDisposeFactory.Create(test));
    }
  }
}
