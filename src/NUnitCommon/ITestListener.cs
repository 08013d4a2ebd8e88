/*
 * Declares the start and finish callbacks that extra test listeners receive.
 */
namespace JetBrains.TeamCity.NUnitCommon
{
  // Told of each test that starts and finishes, beside the build log.
  public interface ITestListener
  {
    void TestStarted(string name);
    void TestFinished(string name);
  }
}
