/*
 * Pins down which names a TestNamesSet built from a list holds, and when it counts as empty.
 */
using System.Collections;
using JetBrains.TeamCity.NUnitCommon;
using Xunit;

namespace NUnitLauncher.Tests
{
  public class TestNamesSetTests
  {
    [Fact]
    public void HoldsAFixtureByItsNameOrATestUnderIt()
    {
      TestNamesSet set = new TestNamesSet(new ArrayList { "Ns.Fixture.Test", "Other" });
      Assert.True(set.Contains("Ns.Fixture"));
      Assert.True(set.Contains("Other"));
      // Ns.Fix is a string prefix of Ns.Fixture yet is not held, and neither is a name below a
      // listed test.
      Assert.False(set.Contains("Ns.Fix"));
      Assert.False(set.Contains("Ns.Fixture.Test.More"));
      Assert.False(set.IsEmpty);
      Assert.True(new TestNamesSet(new ArrayList()).IsEmpty);
    }
  }
}
