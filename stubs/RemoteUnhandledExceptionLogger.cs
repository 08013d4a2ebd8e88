// Stand-in for JetBrains.TeamCity.Utils.RemoteUnhandledExceptionLogger (JetBrains' TeamCity utility
// library, which can't be had here): reports the unhandled exceptions of a test domain to an
// IErrorLogger in the launcher's domain.
using System;

namespace JetBrains.TeamCity.Utils
{
  public class RemoteUnhandledExceptionLogger : EternalMarshalByRef
  {
    public interface IErrorLogger
    {
      void Error(string message);
    }

    private readonly IErrorLogger myLogger;
    private RemoteUnhandledExceptionLogger myRemote;

    public RemoteUnhandledExceptionLogger()
    {
    }

    private RemoteUnhandledExceptionLogger(IErrorLogger logger)
    {
      myLogger = logger;
    }

    public static void StartLogging(AppDomain domain, IErrorLogger logger)
    {
      Type type = typeof(RemoteUnhandledExceptionLogger);
      RemoteUnhandledExceptionLogger listener = (RemoteUnhandledExceptionLogger) domain.CreateInstanceFromAndUnwrap(type.Assembly.Location, type.FullName);
      listener.Listen(new RemoteUnhandledExceptionLogger(logger));
    }

    // Called in the test domain with the launcher's side.
    public void Listen(RemoteUnhandledExceptionLogger remote)
    {
      myRemote = remote;
      AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
    }

    private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      myRemote.Error("Unhandled exception in " + AppDomain.CurrentDomain.FriendlyName + ": " + e.ExceptionObject);
    }

    public void Error(string message)
    {
      myLogger.Error(message);
    }
  }
}
