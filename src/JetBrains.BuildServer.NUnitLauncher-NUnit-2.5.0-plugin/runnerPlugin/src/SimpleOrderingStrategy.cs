/*
 * Ordering strategy that accepts, by name, only the tests that the ordering info lists as recently
 * failed, and records each name it accepts. ForAllOtherTests then builds a second strategy from
 * that record, so the listed tests can be run in a first pass and the remaining tests afterwards.
 * For modes that supply no names, the strategy is empty from the start.
 */
using System;
using System.Collections;
using JetBrains.Container;
using JetBrains.TeamCity.NUnitCommon;
using JetBrains.TeamCity.Utils;
using log4net;


namespace JetBrains.TeamCity.NUnitLauncher
{
  [Serializable]
  [ComponentImplementation]
  public class SimpleOrderingStrategy : EternalMarshalByRef, ITestOrderingStrategy
  {
    
    /// <summary>
    /// Names that RunClass accepts, fixed at construction.
    /// </summary>
    private readonly TestNamesSet myTestList; 
    private readonly ILog LOG = LogManagerHelper.GetCurrentClassLogger();
    /// <summary>
    /// Every accepted name in order of acceptance; a name asked for twice is recorded twice.
    /// </summary>
    private readonly ArrayList myRunnedTests = new ArrayList();

    public SimpleOrderingStrategy(TestOrderingInfo info)
    {
      LOG.InfoFormat("Info.Mode:{0}", info.Mode);
      myTestList = new TestNamesSet(CreateTestsList(info));
    }

    private static ArrayList CreateTestsList(TestOrderingInfo info)
    {
      switch (info.Mode)
      {
        // Both recently-failed modes take the info's names; new-and-modified and disabled modes
        // give an empty list, so every request is rejected.
        case RiskGroupMode.RECENTLY_FAILED:
        case RiskGroupMode.RECENTLY_FAILED_AND_NEW_AND_MODIFIED:
          return new ArrayList(info.TestNames);
        case RiskGroupMode.NEW_AND_MODIFIED:
        case RiskGroupMode.DISABLED:
          return new ArrayList();
        default:
          // Any other mode makes construction throw.
          throw new Exception("Recently failed tests mode: " + info.Mode + " is not supported");
      }
    }

    public bool RunClass(String name)
    {
      bool isAccepted = RunClassInternal(name);
      LOG.DebugFormat("Requested-->{0}. " + (isAccepted? "Accepted" : "Rejected"), name);
      return isAccepted;
    }

    private bool RunClassInternal(String name)
    {
      if (myTestList.Contains(name))
      {
        myRunnedTests.Add(name);
        return true;
      }
      return false;
    }

    public bool IsEmpty
    {
      get { return myTestList.IsEmpty; }
    }

    /// <summary>
    /// Built from the names accepted so far, so it should be requested only after the first pass
    /// has finished asking.
    /// </summary>
    public ITestOrderingStrategy ForAllOtherTests()
    {
      return new ForAllOtherOrderingStrategy(myRunnedTests);
    }

   
  }
}
