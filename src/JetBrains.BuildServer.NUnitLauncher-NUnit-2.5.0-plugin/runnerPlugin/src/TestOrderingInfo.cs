/*
 * Decides whether recently failed tests should run first and which test names those are. The mode
 * comes from the build parameter teamcity.tests.runRiskGroupTestsFirst, and the names come from a
 * file whose path is given by teamcity.tests.recentlyFailedTests.file. The abstract base exposes
 * Mode and TestNames and a ToString for logging. The implementation reads both parameters once, in
 * its constructor.
 */
using System;
using System.IO;
using System.Collections;
using JetBrains.BuildServer.CommonLoggers;
using JetBrains.Container;
using JetBrains.TeamCity.Utils;
using log4net;
using System.Text;

namespace JetBrains.TeamCity.NUnitLauncher
{
  [Serializable]
  public abstract class TestOrderingInfo : EternalMarshalByRef
  {
    protected const String RUN_RISK_GROUP_TESTS_FIRST_PARAM = "teamcity.tests.runRiskGroupTestsFirst";
    protected const String RECENTLY_FAILED_VALUE = "recentlyFailed";
    protected const String NEW_AND_MODIFIED_VALUE = "newAndModified";

    protected const String RECENTLY_FAILED_TESTS_PARAM = "teamcity.tests.recentlyFailedTests";
    protected const String RECENTLY_FAILED_TESTS_SEPARATOR = "\n";

    protected const String RECENTLY_FAILED_TESTS_FILE_PARAM = "teamcity.tests.recentlyFailedTests.file";

    /// <summary>
    /// The implementation here produces only RECENTLY_FAILED or DISABLED.
    /// </summary>
    public abstract RiskGroupMode Mode { get; }
    public abstract String[] TestNames { get; }

    /// <summary>
    /// Mode RECENTLY_FAILED with names A and B gives "TestInfo:RECENTLY_FAILED:A, B, ", with a
    /// separator after the last name too.
    /// </summary>
    public override String ToString()
    {
      StringBuilder result = new StringBuilder();
      result.Append("TestInfo:").Append(Mode).Append(":");
      foreach (String s in TestNames)
        result.Append(s).Append(", ");
      return result.ToString();
    }
  }

	[Serializable]
  [ComponentImplementation]
	public class TestOrderingInfoImpl : TestOrderingInfo
  {
    private static readonly ILog LOG = LogManagerHelper.GetCurrentClassLogger();

    private readonly RiskGroupMode myMode;
    /// <summary>
    /// Starts as an empty array, so TestNames is never null. It stays empty when no file is given,
    /// the file is missing or reading fails.
    /// </summary>
    private readonly String[] myTestNames = new String[0];

    public TestOrderingInfoImpl(IAgentParameters util)
    {
      String paramValue = util.GetBuildParameter(RUN_RISK_GROUP_TESTS_FIRST_PARAM);
      // A substring test, so any value containing "recentlyFailed", such as
      // "recentlyFailed,newAndModified", enables the mode. A missing value or any other value
      // gives DISABLED.
      myMode = (paramValue != null && StringUtil.Contains(paramValue, RECENTLY_FAILED_VALUE)) ? RiskGroupMode.RECENTLY_FAILED : RiskGroupMode.DISABLED;
      LOG.Info("Recently failed tests mode: " + myMode);

      String failedTestsPath = util.GetBuildParameter(RECENTLY_FAILED_TESTS_FILE_PARAM);
      // Names are read whatever the mode is. A path that does not exist is skipped without a
      // warning.
      if (failedTestsPath != null && File.Exists(failedTestsPath))
      {
        LOG.DebugFormat("Parsing {0} for testNames", failedTestsPath);
        try
        {
          ArrayList names = new ArrayList();
          using (TextReader reader = File.OpenText(failedTestsPath))
          {
            String line;
            while ((line = reader.ReadLine()) != null)
            {
              // Lines are trimmed and blank lines skipped, so "  A.B  " becomes "A.B". Duplicate
              // lines are kept.
              var test = line.Trim();
              if (test.Length == 0) continue;
              names.Add(test);
            }
          }
          // The field is replaced only after the whole file has been read, so a read error leaves
          // it empty rather than partly filled.
          myTestNames = (String[])names.ToArray(typeof(String));
        }
        catch (Exception ex)
        {
          // A read failure is only logged; construction goes on with no test names.
          LOG.Warn("Failed to load testnames from " + failedTestsPath, ex);
        }
      }
      if (LOG.IsInfoEnabled)
      {
        LOG.InfoFormat("RiskTestGroup mode is {0}, environment value is '{1}'", myMode, paramValue);
        // The names are listed only when info logging is enabled.
        LOG.InfoFormat("TestOrderNames are [{0}]", String.Join(", ", myTestNames));
      }
    }

    public override RiskGroupMode Mode
    {
      get { return myMode; }
    }

    public override String[] TestNames
    {
      get { return myTestNames; }
    }
  }
}
