/*
 * Checks the /category-include, /category-exclude and /addin options of the short command line
 * against the sample assembly. This includes runs that stop with exit code 1 when an addin file is
 * missing or contains no addins.
 */
using System.IO;
using JetBrains.TeamCity.NUnitCommon;
using Xunit;

namespace NUnitLauncher.Tests
{
  public class CategoryAndAddinTests
  {
    [Fact]
    public void CategoryFiltersChooseTheTests()
    {
      Assert.Equal(new[] { "Sample.Passing.WritesOutput" }, Launcher.RunSample(null, "/category-include:Fast").Names("testStarted"));
      // Exclude wins over include: Fast,Slow minus Slow leaves only the Fast test.
      Assert.Equal(new[] { "Sample.Passing.WritesOutput" },
        Launcher.RunSample(null, "/category-include:Fast,Slow", "/category-exclude:Slow").Names("testStarted"));

      // Unhandled and Unload are left out as well, so their sample tests, which throw on a thread
      // or block unloading, don't run.
      var excluded = Launcher.RunSample(null, "/category-exclude:Fast,Unhandled,Unload").Names("testStarted");
      Assert.Contains("Sample.Failing.Fails", excluded);
      Assert.Contains("Sample.Passing.ReadsConfig", excluded);
      Assert.DoesNotContain("Sample.Passing.WritesOutput", excluded);
    }

    [Fact]
    public void LoadsAnAddinAndGoesOn()
    {
      Launcher run = Launcher.RunSample(null, "/addin:" + Launcher.Sample);
      Assert.DoesNotContain("addin", run.Output);
      Assert.Equal(new[] { "Sample.dll" }, run.Names("testSuiteFinished"));
      Assert.Equal(0, run.ExitCode);
    }

    [Fact]
    public void FailsTheRunOnAnAddinMissingOrWithoutAddins()
    {
      Launcher missing = Launcher.RunSample(null, "/addin:Missing.dll");
      Assert.Contains("##teamcity[message text='Can|'t find NUnit addin " + missing.Folder + "/Missing.dll' status='FAILURE']", missing.Output);
      Assert.Empty(missing.Names("testStarted"));
      Assert.Equal(1, missing.ExitCode);

      // The NUnitCommon assembly serves as a real assembly that has no NUnitAddinAttribute types.
      string noAddins = typeof(TestNamesSet).Assembly.Location;
      Launcher without = Launcher.RunSample(null, "/addin:" + noAddins);
      Assert.Contains("##teamcity[message text='No addins (types decorated with NUnitAddinAttribute) found in " + noAddins, without.Output);
      Assert.Empty(without.Names("testStarted"));
      Assert.Equal(1, without.ExitCode);
    }
  }
}
