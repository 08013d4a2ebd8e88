/*
 * Lists the three outcomes a single test run can report.
 */
namespace JetBrains.TeamCity.NUnitLauncher
{
  public enum TestRunResult
  {
    Success,
    Failed,
    Ignored
  }
}
