namespace JetBrains.TeamCity.NUnitCommon
{
  // A runner plugin's way in: the launcher runs its PlugableRunner.
  public interface ITestRunner
  {
    IPlugableTestRunner PlugableRunner { get; }
  }

  // Runs the tests in the launcher's process; the result is the launcher's exit code.
  public interface IPlugableTestRunner
  {
    int Run();
  }

  // Runs the tests in a process of their own.
  public interface IProcessTestRunner
  {
  }
}
