/*
 * Inverts another strategy: it runs exactly the classes the wrapped strategy would skip, and
 * ForAllOtherTests returns the wrapped strategy, which undoes the inversion.
 */
using System;

namespace JetBrains.TeamCity.NUnitLauncher {
  [Serializable]
  public class NotStrategy : ITestOrderingStrategy {
    private readonly ITestOrderingStrategy myStrategy;

    public NotStrategy(ITestOrderingStrategy strategy) {
      myStrategy = strategy;
    }

    public ITestOrderingStrategy ForAllOtherTests() {
      return myStrategy;
    }

    public bool IsEmpty {
      get { return false; }
    }

    public bool RunClass(string name) {
      return !myStrategy.RunClass(name);
    }
  }
}
