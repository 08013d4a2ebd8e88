/*
 * Checks behaviour driven by TeamCity build parameters, passed through a build properties file:
 * running recently failed tests first, and reporting an AppDomain that fails to unload. It also
 * drives MyEventPump directly with an NUnit EventQueue and a QueuingEventListener.
 */
using System;
using JetBrains.TeamCity.NUnitLauncher;
using NUnit.Core;
using Xunit;

namespace NUnitLauncher.Tests
{
  public class BuildParameterTests
  {
    [Fact]
    public void RunsTheFixturesOfRecentlyFailedTestsFirst()
    {
      Launcher run = new Launcher();
      string failed = run.Write("failed.txt", "Sample.Failing.Fails\n");
      // The second parameter names the file of failed test names, one per line. The fixture
      // holding Sample.Failing.Fails then runs first, as phase 1.
      run.StartWithFile("teamcity.tests.runRiskGroupTestsFirst=recentlyFailed\nteamcity.tests.recentlyFailedTests.file=" + failed + "\n",
        "", "<Test><Assembly>" + Launcher.Sample + "</Assembly></Test><Formatter Type='PLAIN' />");
      Assert.Equal(new[] { "Sample.Failing.Fails", "Sample.Failing.Ignored", "Sample.Passing.ReadsConfig", "Sample.Passing.WritesOutput" },
        run.Names("testStarted"));
      int phase1 = run.Output.IndexOf("TeamCity Test Reordering. Phase 1: Running selected tests.");
      int phase2 = run.Output.IndexOf("TeamCity Test Reordering. Phase 2: Running the rest of the tests.");
      Assert.InRange(phase1, 0, run.Output.IndexOf("testStarted name='Sample.Failing.Fails'"));
      // Phase 2 starts only after the whole Failing fixture has run, which is why Ignored comes
      // before its message.
      Assert.InRange(phase2, run.Output.IndexOf("testStarted name='Sample.Failing.Ignored'"), run.Output.IndexOf("testStarted name='Sample.Passing.ReadsConfig'"));
      // The results of both phases reach the formatters.
      Assert.Contains("##teamcity[message text='Tests run: 3, Errors: 0, Failures: 1,", run.Output);
    }

    [Fact]
    public void ReportsAnAppDomainThatFailsToUnload()
    {
      // The Unload category selects the sample test whose domain fails to unload. By default the
      // launcher only warns, after 10 tries.
      Launcher warned = Launcher.RunSample(null, "/category-include:Unload");
      Assert.Contains("##teamcity[message text='AppDomain.Unload failed for assembly |'Sample.dll|' within 10 tries.' status='WARNING']", warned.Output);

      // With appDomainUnloadFailed=astest, the same failure is reported as a failed test named
      // after the assembly.
      Launcher asTest = Launcher.RunSample("teamcity.agent.dotNet.nunit.appDomainUnloadFailed=astest\n", "/category-include:Unload");
      Assert.Contains("##teamcity[testFailed name='AppDomain.Unload(Sample.dll)' message='Failed to unload AppDomain within 10 tries.'", asTest.Output);
    }

    [Fact]
    public void MyEventPumpHandsQueuedEventsToItsListenerInOrder()
    {
      EventQueue events = new EventQueue();
      QueuingEventListener listener = new QueuingEventListener();
      // Leaving the using block disposes the pump, and every queued event must have reached the
      // listener before the count is read.
      using (new MyEventPump(listener, events))
      {
        events.Enqueue(new RunStartedEvent("run", 1));
        events.Enqueue(new OutputEvent(new TestOutput("out", TestOutputType.Out)));
        events.Enqueue(new RunFinishedEvent(new Exception("end")));
      }
      Assert.Equal(3, listener.Events.Count);
      Assert.IsType<RunStartedEvent>(listener.Events.Dequeue(false));
      Assert.IsType<OutputEvent>(listener.Events.Dequeue(false));
      Assert.IsType<RunFinishedEvent>(listener.Events.Dequeue(false));
    }
  }
}
