/*
 * Starts the launcher under mono in a new temp folder and keeps its standard output, standard
 * error and exit code. A build properties file can be passed through
 * TEAMCITY_BUILD_PROPERTIES_FILE. The paths of the launcher and the sample assembly come from
 * AssemblyMetadata attributes on the test assembly. Names extracts service-message names from the
 * output, in the order they were printed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace NUnitLauncher.Tests
{
  // Runs the launcher as a process, in a folder of its own, and reads what it prints.
  public class Launcher
  {
    /// <summary>
    /// Made absolute when the type loads, because each run works in a different folder.
    /// </summary>
    public static readonly string Sample = Path.GetFullPath(Setting("Sample"));

    public Launcher()
    {
      Folder = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(Folder);
    }

    public string Folder { get; private set; }
    public string Output { get; private set; }
    public string Error { get; private set; }
    public int ExitCode { get; private set; }

    public static Launcher Run(params string[] args)
    {
      return new Launcher().Start(null, args);
    }

    // Runs it on the sample assembly with the short command line and these options.
    public static Launcher RunSample(string buildProperties, params string[] options)
    {
      // The order is framework, platform and NUnit version first, then the options, then the
      // sample assembly last.
      return new Launcher().Start(buildProperties, new[] { "v4.0", "MSIL", "NUnit-2.5.0" }.Concat(options).Concat(new[] { Sample }).ToArray());
    }

    public string Write(string name, string text)
    {
      string path = Path.Combine(Folder, name);
      File.WriteAllText(path, text);
      return path;
    }

    // Runs it with the arguments file made of the given elements of NUnitArguments.
    public Launcher StartWithFile(string buildProperties, string attributes, string elements)
    {
      // "@@" followed by the file path makes the launcher read its arguments from that XML file.
      return Start(buildProperties, "@@", Write("arguments.xml", "<NUnitArguments NUnitVersion='NUnit-2.5.0' " + attributes + ">" + elements + "</NUnitArguments>"));
    }

    public Launcher Start(string buildProperties, params string[] args)
    {
      ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.GetFullPath(Setting("Launcher")) + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
      start.WorkingDirectory = Folder;
      start.UseShellExecute = false;
      start.RedirectStandardOutput = true;
      start.RedirectStandardError = true;
      if (buildProperties != null) start.EnvironmentVariables["TEAMCITY_BUILD_PROPERTIES_FILE"] = Write("build.properties", buildProperties);
      using (Process process = Process.Start(start))
      {
        // Standard error is read asynchronously while standard output is read to the end, so
        // neither pipe can fill up and stall the process.
        var error = process.StandardError.ReadToEndAsync();
        Output = process.StandardOutput.ReadToEnd();
        Error = error.Result;
        process.WaitForExit();
        ExitCode = process.ExitCode;
      }
      return this;
    }

    // The names of the given service messages, in the order they were printed.
    public List<string> Names(string message)
    {
      // Each match takes the text after name=' up to the next single quote.
      return Regex.Matches(Output, @"##teamcity\[" + message + " name='([^']*)'").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
    }

    private static string Setting(string key)
    {
      // First throws if the test assembly has no AssemblyMetadata attribute with this key.
      return typeof(Launcher).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == key).Value;
    }
  }
}
