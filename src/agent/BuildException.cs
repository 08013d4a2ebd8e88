/*
 * TryOneAssembly rethrows this exception unchanged, so it stops the whole run and is reported by
 * NUnitRunnerBase.
 */
using System;

namespace JetBrains.TeamCity.NUnitLauncher {
  class BuildException : Exception {
    public BuildException(string message) : base(message) { }

    public BuildException(string message, Exception innerException) : base(message, innerException) { }
  }
}
