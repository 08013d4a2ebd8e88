/*
 * Receives unhandled-exception text from a test domain through RemoteUnhandledExceptionLogger and
 * writes it twice: to the log as an error, and to the build's text messages as a warning stamped
 * with the current time.
 */
using System;
using JetBrains.BuildServer.CommonLoggers.Messages;
using JetBrains.Container;
using JetBrains.TeamCity.Utils;
using log4net;

namespace JetBrains.TeamCity.NUnitLauncher {
  public class ErrorLoggerImpl : RemoteUnhandledExceptionLogger.IErrorLogger {
    private static readonly ILog LOG = LogManagerHelper.GetCurrentClassLogger();

    private readonly ITextMessage myTextMessage;

    public ErrorLoggerImpl(ITextMessage textMessage) {
      myTextMessage = textMessage;
    }

    public void Error(string message) {
      LOG.Error(message);
      myTextMessage.Message(DateTime.Now, message, Status.WARNING);
    }
  }
}
