/*
 * Post-run step for one assembly. Every TestResult that NUnit produced is passed through the
 * configured formatters. The step counts results whose top level is a failure, and then either
 * stops the whole run or logs a warning, depending on the halt settings.
 */
using System;
using JetBrains.BuildServer.CommonLoggers.Messages;
using JetBrains.TeamCity.NUnitCommon.Arguments;
using JetBrains.TeamCity.NUnitCommon.NUnit;
using log4net;
using NUnit.Core;

namespace JetBrains.TeamCity.NUnitLauncher
{
  public class ProcessResultAction : TryOneAssemblyTest
  {
    /// <summary>
    /// The log output of this class goes to the NUnitRunnerBase logger category.
    /// </summary>
    private static readonly ILog LOG = LogManager.GetLogger(typeof (NUnitRunnerBase));
    private readonly IFormatter myFormatter;
    private readonly NUnitArguments myNUnitArguments;

    public ProcessResultAction(ITextMessage message, IBuildStatusServiceMessage errorReporter, ITestRunArguments testRunArguments, IFormatter formatter, NUnitArguments nUnitArguments, AssemblyTest test)
      : base(message, errorReporter, testRunArguments, test)
    {
      myFormatter = formatter;
      myNUnitArguments = nUnitArguments;
    }


    /// <summary>
    /// Sums per-result failure counts; two results of which one failed give 1.
    /// </summary>
    protected override int Action(AssemblyTest test)
    {
      int result = 0;
      foreach (TestResult testResult in test.TestResults)
      {
        result += ProcessTestResult(test.AssemblyFile, test.TestElement, testResult);
      }
      return result;
    }

    private int ProcessTestResult(String testAssembly, NUnitTestArguments testElement, TestResult result)
    {
      int failedResults = 0;
      if (result == null)
      {
        LOG.Debug("Tests finished: returned null result");
      }
      else
      {
        LOG.DebugFormat("Tests finished: {0}, executed {1}, stacktrace {2}, failed {3}", result, result.Executed, result.StackTrace, result.IsFailure);
      }
      // The formatters are called before the failure check, so output is written even for a
      // failing run. They are also called when the result is null.
      myFormatter.FormatResult(testElement, result, myNUnitArguments.Formatters);

      // Only the top-level IsFailure flag is checked; a null result counts as nothing failed. Each
      // call therefore returns 0 or 1.
      if (result == null || result.IsFailure)
      {
        LOG.InfoFormat("result == null || result.IsFailure for {0}", testAssembly);
        if (result != null)
        {
          failedResults++;
          // Either halt switch, for this assembly or for the whole run, throws BuildException. Any
          // remaining results of this assembly are then neither formatted nor counted.
          if (testElement.HaltOnFailure || myTestRunArguments.HaltOnFirstFailure)
          {
            String report = string.Format("Some tests has failed in {0}, tests run terminated. {1}", testAssembly, result.Message);
            LOG.Info(report);
            throw new BuildException(report);
          }
          else
          {
            String report = string.Format("Some tests has failed in {0}, tests run continued. {1}", testAssembly, result.Message);
            LOG.Info(report);
            myMessage.Message(DateTime.Now, report, Status.WARNING);
          }
        }
        else
        {
          LOG.InfoFormat("No test result has been returned from NUnit");
        }
      }
      return failedResults;
    }
  }
}
