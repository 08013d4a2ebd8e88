using System;
using System.Collections;

namespace JetBrains.TeamCity.NUnitCommon
{
  // Test names, asked about fixtures: a fixture is in the set when the set holds its name
  // or the name of a test under it (Ns.Fixture.Test is under Ns.Fixture).
  [Serializable]
  public class TestNamesSet
  {
    private readonly ArrayList myNames;

    public TestNamesSet(ArrayList names)
    {
      myNames = new ArrayList(names);
    }

    public bool IsEmpty
    {
      get { return myNames.Count == 0; }
    }

    public bool Contains(string name)
    {
      foreach (string test in myNames)
      {
        if (test == name || test.StartsWith(name + ".", StringComparison.Ordinal)) return true;
      }
      return false;
    }
  }
}
