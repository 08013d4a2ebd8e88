/*
 * Throwing this makes TryOneAssembly.Do log a warning and count the step as 0 failures.
 */
using System;

namespace JetBrains.TeamCity.NUnitLauncher {
  class WarningException : Exception {
    public WarningException(string message) : base(message) { }

    public WarningException(string message, Exception innerException) : base(message, innerException) { }
  }
}
