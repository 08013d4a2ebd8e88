/*
 * Turns NUnit run, suite, test and output callbacks into test-block messages, tracking one open
 * test and one open suite. A test block opens on TestStarted and closes on TestFinished or when
 * the next test starts, and failed or ignored results are reported before it closes. Extra
 * listeners are told of each start and finish, and any error they throw is only logged. Subclasses
 * decide whether a TestResult counts as failed or ignored. An output capturer can be attached for
 * one run, and a recent-test-first mode changes how ignored suites are reported.
 */
using System;
using JetBrains.BuildServer.CommonLoggers;
using JetBrains.BuildServer.CommonLoggers.Messages;
using JetBrains.BuildServer.CommonLoggers.Util;
using JetBrains.Container;
using JetBrains.TeamCity.NUnitCommon;
using JetBrains.TeamCity.Utils;
using log4net;
using NUnit.Core;
using System.IO;

namespace JetBrains.TeamCity.NUnitLauncher {
  [Serializable]
  public abstract class NUnitEventListenerBase : EternalMarshalByRef
  {
    private readonly ITextMessage myMessage;
    private readonly ITestMessage myLogger;
    private readonly ITestListener[] myExtra;
    /// <summary>
    /// Name of the test whose block is open, or null when no block is open.
    /// </summary>
    private string myRunningTest;
    /// <summary>
    /// Only the outermost suite is tracked; SuiteStarted ignores nested suites while this is set.
    /// </summary>
    private string myRunningSuite;
    private StandardOutputsCapturer myCapturer;
    private static readonly ILog LOG = LogManagerHelper.GetCurrentClassLogger();

    private bool myIsRecentTestFirstMode;

    /// <summary>
    /// Disposing the returned object clears the capturer, so AssemblyTest.Run can scope it with a
    /// using block.
    /// </summary>
    public IDisposable SetCapturer(StandardOutputsCapturer capturer)
    {
      myCapturer = capturer;

      return new CapturerDisposer(this);
    }

    [Serializable]
    private class CapturerDisposer : EternalMarshalByRef, IDisposable
    {
      private readonly NUnitEventListenerBase myListener;

      public CapturerDisposer(NUnitEventListenerBase listener)
      {
        myListener = listener;
      }

      public void Dispose()
      {
        myListener.myCapturer = null;
      }
    }

    protected NUnitEventListenerBase(ITestMessage logger, ITextMessage message, ITestListener[] extra) {
      myLogger = logger;
      myExtra = extra;
      myMessage = message;
    }
    
    private class RecentTestFirstDisposable:IDisposable {
      private readonly NUnitEventListenerBase myHost;
      private readonly bool myPrevState;

      /// <summary>
      /// The previous mode is saved so that Dispose restores it, which lets nested scopes unwind in
      /// order.
      /// </summary>
      public RecentTestFirstDisposable(NUnitEventListenerBase host, bool enabled) {
        myHost = host;
        myPrevState = myHost.myIsRecentTestFirstMode;
        myHost.myIsRecentTestFirstMode = enabled;
      }

      public void Dispose() {
        myHost.myIsRecentTestFirstMode = myPrevState;
      }
    }
    
    public IDisposable RecentTestMode(bool enabled) {
      return new RecentTestFirstDisposable(this, enabled);
    }

    protected bool IsRecentTestFirstMode {
      get { return myIsRecentTestFirstMode; }
    }

    public void RunStarted(string name, int testCount) {
    }

    public void RunFinished(TestResult result)
    {
      myMessage.FlushAndWait();
    }

    public void RunStarted(Test[] tests) {
    }

    public void RunFinished(TestResult[] results)
    {
      myMessage.FlushAndWait();
    }

    public void RunFinished(Exception exception) {
      if (exception == null)
        return;
      myMessage.Message(DateTime.Now, ExceptionFormatter.FormatExceptionWithMessage(exception), Status.ERROR);
      myMessage.FlushAndWait();
    }

    public void TestStarted(string testName) {
      // If the previous test never got TestFinished, its block is closed first, so blocks never
      // overlap.
      if (myRunningTest != null)
        CloseTestBlock();
      myRunningTest = testName;
      myLogger.OpenTestBlock(DateTime.Now, myRunningTest);
      OnTestStarted(testName);
    }

    public virtual void TestFinished(TestResult result)
    {
      TestFinishedInternal(result);
    }

    private void TestFinishedInternal(TestResult result)
    {
      // Captured output is flushed while this test's block is still open and before its result is
      // reported.
      if (myCapturer != null)
      {
        myCapturer.FlushAll();
      }

      OnTestFinished(myRunningTest);
      // A null result still closes the block, only without a problem or ignored message.
      if (result != null) {
        ProcessResult(result);
      }
      CloseTestBlock();
    }

    protected void ProcessResult(TestResult result)
    {

      switch (ProcessTestResult(result)) {
        case TestRunResult.Failed: {
            string msg = CreateTestProblemMessage(result);
            // The message is sent on its own and again followed by the stack trace; a null trace
            // becomes an empty string.
            myLogger.TestProblemMessage(DateTime.Now, myRunningTest, msg,
              msg + Environment.NewLine + Safe(result.StackTrace));
            break;
          }
        case TestRunResult.Ignored: {
            myLogger.TestIgnoredMessage(DateTime.Now, myRunningTest, Safe(result.Message));
            break;
          }
      }
    }

    protected virtual string CreateTestProblemMessage(TestResult result)
    {
      return Safe(result.Message);
    }

    private static string Safe(string s) {
      return s ?? string.Empty;
    }

    private void OnTestStarted(string testName) {
      foreach (ITestListener listener in myExtra) {
        try {
          listener.TestStarted(testName);
        } catch (Exception e) {
          LOG.Error("Failed to process OnTestStarted. " + e.Message, e);
        }
      }
    }

    private void OnTestFinished(string name) {
      foreach (ITestListener listener in myExtra) {
        try {
          listener.TestFinished(name);
        } catch (Exception e) {
          LOG.Error("Failed to process OnTestFinished. " + e.Message, e);
        }
      }
    }

    public void SuiteStarted(string name) {
      if (myRunningSuite != null) return;
      myRunningSuite = name;
      myLogger.OpenTestSuite(DateTime.Now, Path.GetFileName(myRunningSuite));
    }

    public void SuiteFinished(string name, TestResult result)
    {
      TestRunResult runResult = ProcessTestResult(result);
      // A failed suite, or an ignored one outside recent-test-first mode, is reported as a
      // pseudo-test named after the suite, so a suite-level failure shows up as a test problem.
      if (runResult == TestRunResult.Failed || (runResult == TestRunResult.Ignored && !IsRecentTestFirstMode))
      {
        TestStarted(name);
        TestFinishedInternal(result);
      }

      // Only the outermost suite's name closes the suite block; Path.GetFileName cuts a path-like
      // name to its last part, e.g. bin/Tests.dll becomes Tests.dll.
      if (name == myRunningSuite) {
        myLogger.CloseTestSuite(DateTime.Now, Path.GetFileName(myRunningSuite));
        myRunningSuite = null;
      }
    }

    public void UnhandledException(Exception exception) {
      if (exception == null)
        return;
      // Inside a test the exception is reported as a problem of that test; outside any test it
      // becomes a build error message.
      if (myRunningTest != null) {
        myLogger.TestProblemMessage(DateTime.Now, myRunningTest, exception.Message,
                                    ExceptionFormatter.FormatExceptionWithMessage(exception));
      } else
        myMessage.ErrorMessage(DateTime.Now, exception.Message,
                               ExceptionFormatter.FormatExceptionWithMessage(exception));
    }

    protected abstract TestRunResult ProcessTestResult(TestResult result);

    public void TestOutput(TestOutput testOutput) {
      // Output that arrives while no test is open is dropped.
      if (myRunningTest == null)
        return;
      switch (testOutput.Type) {
        // Error output is sent with the flag false and all other output with true.
        case TestOutputType.Error: {
            myLogger.TestOutputMessage(DateTime.Now, myRunningTest, false, testOutput.Text);
            break;
          }
        default: {
            myLogger.TestOutputMessage(DateTime.Now, myRunningTest, true, testOutput.Text);
            break;
          }
      }
    }

    private void CloseTestBlock() {
      if (myRunningTest != null) {
        myLogger.CloseTestBlock(DateTime.Now, myRunningTest);
        myRunningTest = null;
      }
    }
  }
}
