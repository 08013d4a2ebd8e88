/*
 * Receives NUnit run events and forwards them, mostly by full test name, to the shared
 * NUnitListenerImpl, logging each event at debug level. The one piece of logic it keeps itself is
 * a suite depth counter. The counter lets the outermost suite's start and finish events be dropped
 * after SetSkipFirstSuite, while all nested suites are still forwarded. Capture and recent-test
 * mode switching are passed straight through, and the returned IDisposable ends them.
 */
using System;
using JetBrains.BuildServer.CommonLoggers.Util;
using JetBrains.Container;
using JetBrains.TeamCity.NUnitCommon;
using JetBrains.TeamCity.Utils;
using log4net;
using NUnit.Core;

namespace JetBrains.TeamCity.NUnitLauncher
{
  [Serializable]
  [ComponentImplementation]
  public class NUnitEventListener : EternalMarshalByRef, EventListener, INUnitEventListener
  {
    private static readonly ILog LOG = LogManagerHelper.GetCurrentClassLogger();
    private readonly NUnitListenerImpl myImpl;
    /// <summary>
    /// Depth before the next suite event. Starting at 1 forwards every suite. Starting at 0
    /// swallows the outermost suite: its start sees 0 and only increments, and its finish
    /// decrements back to 0 and is not forwarded.
    /// </summary>
    private int mySuiteDepth = 1;

    public NUnitEventListener(NUnitListenerImpl impl)
    {
      myImpl = impl;
    }

    #region EventListener Members

    /// <summary>
    /// Has effect only if called before the first SuiteStarted. Later calls reset the count mid-run
    /// and unbalance starts against finishes.
    /// </summary>
    public void SetSkipFirstSuite()
    {
      mySuiteDepth = 0;
    }

    public IDisposable SetCapturer(StandardOutputsCapturer capturer)
    {
      return myImpl.SetCapturer(capturer);
    }

    public IDisposable RecentTestMode(bool enabled)
    {
      return myImpl.RecentTestMode(enabled);
    }

    public void TestStarted(TestName testName)
    {
      LOG.DebugFormat("TestStarted. name: {0}", testName.FullName);
      myImpl.TestStarted(testName.FullName);
    }

    public void SuiteStarted(TestName testName)
    {
      LOG.DebugFormat("SuiteStarted. name: {0}", testName.FullName);
      // Post-increment means the test uses the depth before this suite. With skipping on, the root
      // sees 0 (skipped) and a child sees 1 (forwarded).
      if (mySuiteDepth++ > 0) myImpl.SuiteStarted(testName.FullName);
    }

    public void SuiteFinished(TestResult result)
    {
      LogFinish("SuiteFinished:", result);

      // Pre-decrement mirrors SuiteStarted: a child suite finishing takes depth 2 to 1 and is
      // forwarded, and the root takes 1 to 0 and is not.
      if (--mySuiteDepth > 0) myImpl.SuiteFinished(result.Test.TestName.FullName, result);
    }

    public void RunStarted(String name, int testCount)
    {
      LOG.DebugFormat("RunStarted: Name={0}, count = {1}", name, testCount);
      myImpl.RunStarted(name, testCount);
    }

    public void RunFinished(TestResult result)
    {
      myImpl.RunFinished(result);
    }

    public void RunFinished(Exception exception)
    {
      myImpl.RunFinished(exception);
    }

    public void TestFinished(TestResult result)
    {
      LogFinish("TestFinished:", result);
      
      myImpl.TestFinished(result);
    }

    public void UnhandledException(Exception exception)
    {
      myImpl.UnhandledException(exception);
    }

    public void TestOutput(TestOutput testOutput)
    {
      myImpl.TestOutput(testOutput);
    }

    #endregion

    /// <summary>
    /// The string is built only when debug logging is on, so the property reads cost nothing
    /// otherwise.
    /// </summary>
    private static void LogFinish(String eventName, TestResult result)
    {
      if (LOG.IsDebugEnabled)
      {
        LOG.DebugFormat(eventName + " ResultState:{0}, "
                        + "RunState:{1}, "
                        + "FailureSite:{2}, "
                        + "message:{3}, "
                        + "stacktrace:{4}, "
                        + "name:{5}, "
                        + "description:{6}",
                        result.ResultState,
                        "",
                        result.FailureSite,
                        result.Message,
                        result.StackTrace,
                        result.Name,
                        result.Description);
      }
    }
  }
}
