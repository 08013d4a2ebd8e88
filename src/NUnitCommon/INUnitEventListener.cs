namespace JetBrains.TeamCity.NUnitCommon
{
  // The NUnit event listener of a runner plugin.
  public interface INUnitEventListener
  {
  }
}
