using JetBrains.TeamCity.NUnitCommon.NUnit;

namespace JetBrains.TeamCity.NUnitCommon.Arguments
{
  // What the launcher was asked to run, from its command line or its arguments file.
  public interface ITestRunArguments
  {
    string Framework { get; }
    string Platform { get; }
    bool HaltOnError { get; }
    bool HaltOnFirstFailure { get; }
    bool HaltOnFailureAtEnd { get; }
    NUnitTestArguments[] Tests { get; }
    string[] Addins { get; }
    NUnitFormatter[] Formatters { get; }
  }
}
