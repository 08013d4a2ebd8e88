/*
 * Holds the message sink, run arguments and build-status reporter that each action factory passes
 * to every step it creates, so all steps share the same three services.
 */
using JetBrains.BuildServer.CommonLoggers.Messages;
using JetBrains.TeamCity.NUnitCommon.Arguments;

namespace JetBrains.TeamCity.NUnitLauncher {
  public class ActionFactoryBase {
    protected readonly ITextMessage myMessage;
    protected readonly ITestRunArguments myTestArgs;
    protected readonly IBuildStatusServiceMessage myErrorReporter;

    public ActionFactoryBase(ITextMessage message, ITestRunArguments testArgs, IBuildStatusServiceMessage errorReporter) {
      myMessage = message;
      myErrorReporter = errorReporter;
      myTestArgs = testArgs;
    }
  }
}
