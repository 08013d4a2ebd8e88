/*
 * Runs the launcher through an XML arguments file and checks what its attributes and elements do.
 * It covers result formatters writing to files and to the log, and the three halt options that
 * decide when a run stops and which exit code it gives. It also checks that a Test element's own
 * config file reaches the test domain. Each test starts the launcher as a separate process in a
 * fresh folder and reads the service messages it prints.
 */
using System.IO;
using Xunit;

namespace NUnitLauncher.Tests
{
  public class ArgumentsFileTests
  {
    /// <summary>
    /// The counts below follow from the sample assembly: 3 tests run, 1 failure and 1 test not run.
    /// </summary>
    private static readonly string SAMPLE = "<Test><Assembly>" + Launcher.Sample + "</Assembly></Test>";

    [Fact]
    public void WritesXmlAndPlainResultFilesAndPlainToTheLog()
    {
      Launcher run = new Launcher().StartWithFile(null, "", SAMPLE
        + "<Formatter Type='XML' UseFile='true' Extension='.xml' OutputDirectory='results' />"
        + "<Formatter Type='PLAIN' UseFile='true' Extension='.txt' OutputDirectory='results' />"
        + "<Formatter Type='PLAIN' />");
      // Result files go under OutputDirectory, relative to the launcher's working folder. Each is
      // named after the assembly, then "-results", then the Extension.
      string xml = File.ReadAllText(Path.Combine(run.Folder, "results", "Sample.dll-results.xml"));
      Assert.Contains("<test-results name=\"Sample.dll\" total=\"3\" errors=\"0\" failures=\"1\" not-run=\"1\"", xml);
      string plain = File.ReadAllText(Path.Combine(run.Folder, "results", "Sample.dll-results.txt"));
      Assert.StartsWith("Tests run: 3, Errors: 0, Failures: 1,", plain);
      Assert.Contains("Errors and Failures:", plain);
      Assert.Contains("1) Test Failure : Sample.Failing.Fails", plain);
      Assert.Contains("Tests Not Run:", plain);
      Assert.Contains("1) Ignored : Sample.Failing.Ignored", plain);
      // The third formatter has no UseFile, so it prints its summary to the log as a message.
      Assert.Contains("##teamcity[message text='Tests run: 3, Errors: 0, Failures: 1,", run.Output);
    }

    [Fact]
    public void HaltOnFirstFailureStopsAfterTheFirstAssemblyWithFailures()
    {
      // The same assembly is listed twice, so halting after the first shows up as one suite
      // instead of two.
      string twice = "<Test><Assembly>" + Launcher.Sample + "</Assembly><Assembly>" + Launcher.Sample + "</Assembly></Test>";
      Launcher halted = new Launcher().StartWithFile(null, "HaltOnFirstFailure='true'", twice);
      Assert.Single(halted.Names("testSuiteStarted"));
      Assert.Contains("Some tests has failed in " + Launcher.Sample + ", tests run terminated.", halted.Output);
      // The halted run exits with 1. The continued run below still exits with 0 despite the same
      // failure.
      Assert.Equal(1, halted.ExitCode);

      Launcher continued = new Launcher().StartWithFile(null, "", twice);
      Assert.Equal(2, continued.Names("testSuiteStarted").Count);
      Assert.Contains("Some tests has failed in " + Launcher.Sample + ", tests run continued.", continued.Output);
      Assert.Equal(0, continued.ExitCode);
    }

    [Fact]
    public void HaltOnFailureAtEndFailsTheRunWithTheCount()
    {
      // Everything still runs; only at the end is the failed-test count reported as a FAILURE
      // message, with exit code 1.
      Launcher run = new Launcher().StartWithFile(null, "HaltOnFailureAtEnd='true'", SAMPLE);
      Assert.Contains("##teamcity[message text='1 Test(s) failed.' status='FAILURE']", run.Output);
      Assert.Equal(1, run.ExitCode);
    }

    [Fact]
    public void HaltOnErrorStopsOnARunnerCrashElseTheRunGoesOn()
    {
      // Broken.dll is relative to the run folder and comes first, so halting on its crash leaves
      // the sample unrun.
      string tests = "<Test><Assembly>Broken.dll</Assembly><Assembly>" + Launcher.Sample + "</Assembly></Test>";
      Launcher halted = new Launcher();
      string broken = halted.Write("Broken.dll", "not an assembly");
      halted.StartWithFile(null, "HaltOnError='true'", tests);
      Assert.Contains("Failure executing test(s) on assembly " + broken, halted.Output);
      Assert.Empty(halted.Names("testSuiteStarted"));
      Assert.Equal(1, halted.ExitCode);

      Launcher continued = new Launcher();
      broken = continued.Write("Broken.dll", "not an assembly");
      continued.StartWithFile(null, "", tests);
      Assert.Contains("##teamcity[message text='NUnit Error: ", continued.Output);
      Assert.Contains("##teamcity[buildStatus status='ERROR' text='NUnit runner crashed on " + broken + " {build.status.text}']", continued.Output);
      Assert.Equal(new[] { "Sample.dll" }, continued.Names("testSuiteStarted"));
      Assert.Equal(0, continued.ExitCode);
    }

    [Fact]
    public void TheTestElementsConfigFileReachesTheTestDomain()
    {
      Launcher run = new Launcher();
      string config = run.Write("other.config", "<configuration><appSettings><add key='sample' value='from another file' /></appSettings></configuration>");
      run.StartWithFile(null, "", "<Test AppConfigFile='" + config + "'><Assembly>" + Launcher.Sample + "</Assembly></Test>");
      // ReadsConfig expects the value from Sample.dll.config. Its failure message showing "from
      // another file" therefore proves that the AppConfigFile was the config loaded.
      Assert.Matches("##teamcity\\[testFailed name='Sample.Passing.ReadsConfig' message='.*But was:  \"from another file\"", run.Output);
    }
  }
}
