/*
 * Runs the launcher on the sample assembly and checks the service messages it prints for suites,
 * tests, failures, ignored tests and captured output. It also covers a missing assembly, a command
 * line that is empty or too short, an unknown NUnit version, and an exception thrown on a test's
 * own thread.
 */
using System.IO;
using Xunit;

namespace NUnitLauncher.Tests
{
  public class RunTests
  {
    [Fact]
    public void ReportsSuitesTestsFailuresIgnoresAndOutput()
    {
      Launcher run = Launcher.RunSample(null);
      Assert.Equal(0, run.ExitCode);
      Assert.Equal(new[] { "Sample.dll" }, run.Names("testSuiteStarted"));
      Assert.Equal(new[] { "Sample.dll" }, run.Names("testSuiteFinished"));
      // [Explicit] fixtures and tests are left out; failed fixtures are reported as ignored tests of their own.
      string[] tests = { "Sample.Failing.Fails", "Sample.Failing.Ignored", "Sample.Failing", "Sample.Passing.ReadsConfig",
        "Sample.Passing.WritesOutput", "Sample", Launcher.Sample };
      // Starts and finishes give the same names in the same order.
      Assert.Equal(tests, run.Names("testStarted"));
      Assert.Equal(tests, run.Names("testFinished"));
      // The message begins with the prefix that NUnitListenerImpl adds for FailureSite.Test,
      // followed by the NUnit assertion text with newlines escaped as |n.
      Assert.Contains("##teamcity[testFailed name='Sample.Failing.Fails' message='Test(s) failed.   one is not two|n  Expected: 1|n  But was:  2|n' details='", run.Output);
      Assert.Contains("at Sample.Failing.Fails ()", run.Output);
      Assert.Contains("##teamcity[testIgnored name='Sample.Failing.Ignored' message='not ready']", run.Output);
      Assert.Contains("##teamcity[testStdOut name='Sample.Passing.WritesOutput' out='Hello from the sample|n']", run.Output);
      // Sample.dll.config reaches the test domain: ReadsConfig passes.
      Assert.DoesNotContain("testFailed name='Sample.Passing.ReadsConfig'", run.Output);
    }

    [Fact]
    public void SkipsAMissingAssemblyWithAWarningAndRunsOneNamedRelatively()
    {
      Launcher run = new Launcher();
      File.Copy(Launcher.Sample, Path.Combine(run.Folder, "Sample.dll"));
      // Both assembly names are relative to the run folder, where the sample was copied.
      run.Start(null, "v4.0", "MSIL", "NUnit-2.5.0", "Missing.dll", "Sample.dll");
      Assert.Contains("##teamcity[message text='Assembly file \"Missing.dll\" does not exist. Assembly is skipped.' status='WARNING']", run.Output);
      Assert.Equal(new[] { "Sample.dll" }, run.Names("testSuiteStarted"));
    }

    [Fact]
    public void RefusesToStartWithoutAssembliesOrPlugin()
    {
      Launcher noAssembly = Launcher.Run("v4.0", "MSIL", "NUnit-2.5.0");
      Assert.Contains("Failed to start tests without parameters.", noAssembly.Error);
      // Only the low byte is compared, because a -1 exit code reads as 255 where exit codes are
      // limited to 0 to 255.
      Assert.Equal(-1 & 0xFF, noAssembly.ExitCode & 0xFF);

      Launcher tooFew = Launcher.Run("v4.0", "MSIL");
      Assert.Contains("Usage:", tooFew.Error);
      Assert.NotEqual(0, tooFew.ExitCode);

      Launcher noPlugin = Launcher.Run("v4.0", "MSIL", "NUnit-0.0", Launcher.Sample);
      Assert.Contains("No runner plugin for NUnit version NUnit-0.0", noPlugin.Error);
      Assert.NotEqual(0, noPlugin.ExitCode);
    }

    [Fact]
    public void ReportsAnUnhandledExceptionInTheTestDomainAsAWarning()
    {
      Launcher run = Launcher.RunSample(null, "/category-include:Unhandled");
      Assert.Matches("##teamcity\\[message text='Unhandled exception in Sample.dll: System.InvalidOperationException: thrown on a thread.*status='WARNING'\\]", run.Output);
      // ThrowsOnAThread still finishes normally. The thread's exception is reported separately as
      // a warning, and the exit code stays 0.
      Assert.Equal(new[] { "Sample.ExplicitFixture.ThrowsOnAThread" }, run.Names("testFinished"));
      Assert.Equal(0, run.ExitCode);
    }
  }
}
