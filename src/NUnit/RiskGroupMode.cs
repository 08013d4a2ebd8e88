/*
 * Lists risk-group modes as plain sequential values that can be serialized.
 */
using System;

namespace JetBrains.TeamCity.NUnitLauncher
{
  [Serializable]
  [Flags]
  public enum RiskGroupMode
  {
    RECENTLY_FAILED = 0,
    NEW_AND_MODIFIED = 1,
    RECENTLY_FAILED_AND_NEW_AND_MODIFIED = 2,
    DISABLED = 3
  }
}
