/*
 * Picks which test classes run by name, and derives a strategy for the other tests.
 */
namespace JetBrains.TeamCity.NUnitLauncher
{
  public interface ITestOrderingStrategy
  {
    bool RunClass(string name);
    bool IsEmpty { get; }
    ITestOrderingStrategy ForAllOtherTests();
  }
}
