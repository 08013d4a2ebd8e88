// Stand-in for JetBrains.BuildServer.CommonLoggers.Messages (JetBrains' TeamCity build loggers,
// which can't be had here): what the launcher reports to the build log through.
// ServiceMessageWriter prints it all as TeamCity service messages, one a line.
using System;
using System.IO;
using System.Text;
using JetBrains.TeamCity.Utils;

namespace JetBrains.BuildServer.CommonLoggers.Messages
{
  public enum Status
  {
    NORMAL,
    WARNING,
    FAILURE,
    ERROR,
    DEBUG
  }

  public enum ServiceMessageBuildStatus
  {
    ERROR
  }

  public interface ITextMessage
  {
    void Message(DateTime time, string text, Status status);
    void ErrorMessage(DateTime time, string text, string details);
    void FlushAndWait();
  }

  public interface ITestMessage
  {
    void OpenTestSuite(DateTime time, string name);
    void CloseTestSuite(DateTime time, string name);
    void OpenTestBlock(DateTime time, string name);
    void CloseTestBlock(DateTime time, string name);
    void TestProblemMessage(DateTime time, string name, string message, string details);
    void TestIgnoredMessage(DateTime time, string name, string message);
    void TestOutputMessage(DateTime time, string name, bool isStandardOutput, string text);
  }

  public interface IBuildStatusServiceMessage
  {
    string OldStatusText { get; }
    void SetStatus(ServiceMessageBuildStatus status, string text);
  }

  public class ServiceMessageWriter : ITextMessage, ITestMessage, IBuildStatusServiceMessage
  {
    private readonly TextWriter myOut;

    public ServiceMessageWriter(TextWriter output)
    {
      myOut = output;
    }

    /// <summary>
    /// Every method in this stub ignores its time argument. No timestamp attribute is written, so
    /// TeamCity dates each message when it reads it.
    /// </summary>
    public void Message(DateTime time, string text, Status status)
    {
      Write("message", "text", text, "status", status == Status.DEBUG ? "NORMAL" : status.ToString());
    }

    public void ErrorMessage(DateTime time, string text, string details)
    {
      Write("message", "text", text, "errorDetails", details, "status", "ERROR");
    }

    public void FlushAndWait()
    {
      myOut.Flush();
    }

    public void OpenTestSuite(DateTime time, string name)
    {
      Write("testSuiteStarted", "name", name);
    }

    public void CloseTestSuite(DateTime time, string name)
    {
      Write("testSuiteFinished", "name", name);
    }

    public void OpenTestBlock(DateTime time, string name)
    {
      Write("testStarted", "name", name, "captureStandardOutput", "false");
    }

    public void CloseTestBlock(DateTime time, string name)
    {
      Write("testFinished", "name", name);
    }

    public void TestProblemMessage(DateTime time, string name, string message, string details)
    {
      Write("testFailed", "name", name, "message", message, "details", details);
    }

    public void TestIgnoredMessage(DateTime time, string name, string message)
    {
      Write("testIgnored", "name", name, "message", message);
    }

    public void TestOutputMessage(DateTime time, string name, bool isStandardOutput, string text)
    {
      Write(isStandardOutput ? "testStdOut" : "testStdErr", "name", name, "out", text);
    }

    /// <summary>
    /// A fixed value: the placeholder that TeamCity replaces, inside a buildStatus text, with the
    /// build's previous status text.
    /// </summary>
    public string OldStatusText
    {
      get { return "{build.status.text}"; }
    }

    public void SetStatus(ServiceMessageBuildStatus status, string text)
    {
      Write("buildStatus", "status", status.ToString(), "text", text);
    }

    private void Write(string messageName, params string[] attributes)
    {
      StringBuilder line = new StringBuilder("##teamcity[").Append(messageName);
      for (int i = 0; i < attributes.Length; i += 2)
        line.Append(' ').Append(attributes[i]).Append("='").Append(Escape(attributes[i + 1])).Append('\'');
      lock (myOut)
      {
        myOut.WriteLine(line.Append(']'));
        myOut.Flush();
      }
    }

    /// <summary>
    /// TeamCity's format also escapes U+0085, U+2028 and U+2029 as |x, |l and |p. This stub passes
    /// those characters through unchanged.
    /// </summary>
    private static string Escape(string value)
    {
      return value.Replace("|", "||").Replace("'", "|'").Replace("\n", "|n").Replace("\r", "|r")
        .Replace("[", "|[").Replace("]", "|]");
    }
  }

  // Carries an ITextMessage into another AppDomain: the calls made there come back to the message here.
  [Serializable]
  public class SerializableTextMessage : EternalMarshalByRef, ITextMessage
  {
    private readonly ITextMessage myMessage;

    public SerializableTextMessage(ITextMessage message)
    {
      myMessage = message;
    }

    public void Message(DateTime time, string text, Status status)
    {
      myMessage.Message(time, text, status);
    }

    public void ErrorMessage(DateTime time, string text, string details)
    {
      myMessage.ErrorMessage(time, text, details);
    }

    public void FlushAndWait()
    {
      myMessage.FlushAndWait();
    }
  }
}
