/*
 * Maps NUnit 2.5 test results onto the three outcomes of TeamCity's test reporting and puts the
 * stage that failed in front of each failure report. It does this by overriding two hooks of
 * NUnitEventListenerBase, which receives the logger, the message sink and any extra listeners
 * through the constructor. The class is marked for the component container.
 */
using System;
using JetBrains.BuildServer.CommonLoggers.Messages;
using JetBrains.Container;
using JetBrains.TeamCity.NUnitCommon;
using NUnit.Core;

namespace JetBrains.TeamCity.NUnitLauncher
{
  [Serializable]
  [ComponentImplementation]
  public class NUnitListenerImpl : NUnitEventListenerBase
  {
    public NUnitListenerImpl(ITestMessage logger, ITextMessage message, ITestListener[] extra) : base(logger, message, extra)
    {
    }

    /// <summary>
    /// Ignored-like states give Ignored, Success gives Success and Error gives Failed. A Failure at
    /// site Parent gives Ignored. Every other Failure, and any state not listed, falls through to
    /// the last line, where only site Child gives Ignored.
    /// </summary>
    protected override TestRunResult ProcessTestResult(TestResult result)
    {
      switch (result.ResultState)
      {
        case ResultState.Ignored:
        case ResultState.NotRunnable:
        case ResultState.Skipped:
        case ResultState.Inconclusive:
          return TestRunResult.Ignored;
        case ResultState.Success:
          return TestRunResult.Success;
        case ResultState.Error:
          return TestRunResult.Failed;
        case ResultState.Failure:
          if (result.FailureSite == FailureSite.Parent)
            return TestRunResult.Ignored;
          break;
      }
      return result.FailureSite == FailureSite.Child ? TestRunResult.Ignored : TestRunResult.Failed;
      
    }

    /// <summary>
    /// For example, a test whose SetUp threw gets "SetUp method failed. " in front of the base
    /// message. Sites Parent, Child and any others add nothing.
    /// </summary>
    private static String CreateExtraMessage(TestResult result)
    {
      switch (result.FailureSite)
      {
        case FailureSite.SetUp:
          return "SetUp method failed. ";
        case FailureSite.TearDown:
          return "TearDown method failed. ";
        case FailureSite.Test:
          return "Test(s) failed. ";
      }
      return "";
    }

    protected override String CreateTestProblemMessage(TestResult result)
    {
      return CreateExtraMessage(result) + base.CreateTestProblemMessage(result);
    }
  }
}
