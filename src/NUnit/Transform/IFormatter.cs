/*
 * Declares how an NUnit test result is written out through the given formatters.
 */
using JetBrains.TeamCity.NUnitCommon.NUnit;

namespace JetBrains.TeamCity.NUnitLauncher
{
  public interface IFormatter
  {
    void FormatResult(NUnitTestArguments testElement, NUnit.Core.TestResult result, NUnitFormatter[] formatters);
  }
}
