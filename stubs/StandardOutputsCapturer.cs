// Stand-in for JetBrains.BuildServer.CommonLoggers.Util.StandardOutputsCapturer (JetBrains' TeamCity
// build loggers, which can't be had here). Created in a test domain, it takes that domain's
// Console.Out and Console.Error while it lives and hands what was written there to its ITextMessage
// on FlushAll and Dispose: standard output as a normal message, standard error as a warning.
using System;
using System.IO;
using JetBrains.BuildServer.CommonLoggers.Messages;
using JetBrains.TeamCity.Utils;

namespace JetBrains.BuildServer.CommonLoggers.Util
{
  public class StandardOutputsCapturer : EternalMarshalByRef, IDisposable
  {
    private readonly ITextMessage myMessage;
    private readonly TextWriter myOldOut = Console.Out;
    private readonly TextWriter myOldError = Console.Error;
    private readonly StringWriter myOut = new StringWriter();
    private readonly StringWriter myError = new StringWriter();

    public StandardOutputsCapturer(ITextMessage message)
    {
      myMessage = message;
      Console.SetOut(myOut);
      Console.SetError(myError);
    }

    public void FlushAll()
    {
      Flush(myOut, Status.NORMAL);
      Flush(myError, Status.WARNING);
    }

    public void Dispose()
    {
      Console.SetOut(myOldOut);
      Console.SetError(myOldError);
      FlushAll();
    }

    private void Flush(StringWriter writer, Status status)
    {
      string text = writer.ToString();
      writer.GetStringBuilder().Length = 0;
      if (text.Length > 0) myMessage.Message(DateTime.Now, text.TrimEnd(), status);
    }
  }
}
