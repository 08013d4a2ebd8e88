// Stand-in for JetBrains.TeamCity.Utils (JetBrains' TeamCity utility library, which can't be had
// here): the small helpers the launcher calls.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using log4net;

namespace JetBrains.TeamCity.Utils
{
  // A MarshalByRefObject whose remote references never expire.
  public class EternalMarshalByRef : MarshalByRefObject
  {
    public override object InitializeLifetimeService()
    {
      return null;
    }
  }

  public static class LogManagerHelper
  {
    // The log4net logger of the class that calls it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static ILog GetCurrentClassLogger()
    {
      return LogManager.GetLogger(new StackFrame(1).GetMethod().DeclaringType);
    }
  }

  public static class ExceptionFormatter
  {
    public static string FormatExceptionWithMessage(Exception e)
    {
      return e.ToString();
    }
  }

  public static class FileUtil
  {
    // The first of the paths that names an existing file, or null.
    public static FileInfo From(params string[] paths)
    {
      foreach (string path in paths)
      {
        if (path != null && File.Exists(path)) return new FileInfo(path);
      }
      return null;
    }

    public static string FullPath(string path)
    {
      return Path.GetFullPath(path);
    }
  }

  public static class StringUtil
  {
    public static bool Contains(string text, string part)
    {
      return text.IndexOf(part, StringComparison.Ordinal) >= 0;
    }
  }
}
