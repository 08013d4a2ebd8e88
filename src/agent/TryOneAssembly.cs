/*
 * Base for the guarded per-assembly steps: Do runs the subclass's Action and turns the outcome
 * into a count that the runner adds to its failures. A BuildException passes through unchanged,
 * and a WarningException becomes a warning that counts 0. Any other exception is reported as an
 * error and sets the build status; it then counts 1, or, when HaltOnError is set, is rethrown as a
 * BuildException that stops the run.
 */
using System;
using System.Globalization;
using JetBrains.BuildServer.CommonLoggers.Messages;
using JetBrains.TeamCity.NUnitCommon;
using JetBrains.TeamCity.NUnitCommon.Arguments;
using JetBrains.TeamCity.Utils;

namespace JetBrains.TeamCity.NUnitLauncher {
  public abstract class TryOneAssembly {
    protected readonly IBuildStatusServiceMessage myErrorReporter;
    protected readonly ITextMessage myMessage;
    protected readonly ITestRunArguments myTestRunArguments;

    protected TryOneAssembly(IBuildStatusServiceMessage errorReporter, ITextMessage message, ITestRunArguments testRunArguments) {
      myErrorReporter = errorReporter;
      myMessage = message;
      myTestRunArguments = testRunArguments;
    }

    public int Do() {
      try {
        return Action();
      } catch (BuildException) {
        throw;
      } catch (WarningException e) {
        myMessage.Message(DateTime.Now, e.Message, Status.WARNING);
        return 0;
      } catch (Exception e) {
        myMessage.Message(DateTime.Now, "NUnit Error: " + ExceptionFormatter.FormatExceptionWithMessage(e), Status.ERROR);
        // The crash note is placed before the reporter's old status text, so the earlier text is
        // kept.
        myErrorReporter.SetStatus(ServiceMessageBuildStatus.ERROR, "NUnit runner crashed on " + CurrentAssemblyPath + " " + myErrorReporter.OldStatusText);
        if (!myTestRunArguments.HaltOnError) return 1;
        var nunitVersion = typeof(NUnit.Core.TestResult).Assembly.GetName().Version;
        // The arguments are given in the order assembly, exception, version, so {2} in the text
        // shows the NUnit version and {1} the exception.
        throw new BuildException(string.Format(CultureInfo.InvariantCulture,
          "Failure executing test(s) on assembly {0} with NUnit {2}. {1}",
          CurrentAssemblyPath, ExceptionFormatter.FormatExceptionWithMessage(e), nunitVersion), e);
      }
    }

    protected abstract int Action();
    protected abstract string CurrentAssemblyPath { get; }
  }
}
