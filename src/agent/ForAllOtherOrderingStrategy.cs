/*
 * Ordering strategy that runs only classes whose names are not in the given list of started tests;
 * wrapping it in NotStrategy selects exactly those listed tests instead.
 */
using System;
using System.Collections;
using JetBrains.TeamCity.NUnitCommon;

namespace JetBrains.TeamCity.NUnitLauncher {
  [Serializable]
  public class ForAllOtherOrderingStrategy : ITestOrderingStrategy {
    private readonly TestNamesSet myStartedTests;

    public ForAllOtherOrderingStrategy(ArrayList startedTestNames) {
      myStartedTests = new TestNamesSet(startedTestNames);
    }

    public ITestOrderingStrategy ForAllOtherTests() {
      return new NotStrategy(this);
    }

    public bool IsEmpty {
      // Never reports empty, even for an empty name list, in which case every class runs.
      get { return false; }
    }

    public bool RunClass(string name) {
      return !myStartedTests.Contains(name);
    }
  }
}
