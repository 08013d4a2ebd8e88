/*
 * Defines the contract for preparing a test AppDomain, loading an assembly into an NUnit runner,
 * running it with category and ordering filters, and merging or copying the results it returns.
 */
using System;
using JetBrains.TeamCity.NUnitCommon.NUnit;
using NUnit.Core;

namespace JetBrains.TeamCity.NUnitLauncher
{
  public interface INUnitRunnerProvider
  {
    Type TestRunnerType { get; }
    void SetUpDomain(AppDomain domain);
    void LoadTest(string testAssembly, string testName, TestRunner runner);
    TestResult Run(TestRunner runner, EventListener logger, NUnitTestArguments testElement, ITestOrderingStrategy info);
    TestResult[] MergeResults(TestResult[] results);
    TestResult CopyToLocalDomain(TestResult fromTestsDomain);
  }
}
