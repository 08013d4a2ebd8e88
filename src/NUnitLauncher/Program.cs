/*
 * Reads the run's arguments from an XML file or positionally and finds the plugin folder for the
 * named NUnit version. It then fills a component container with a service-message writer on
 * standard output, agent parameters, the arguments and all components of the folder's DLLs, and
 * runs the ITestRunner it resolves.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using JetBrains.BuildServer.CommonLoggers;
using JetBrains.BuildServer.CommonLoggers.Messages;
using JetBrains.Container;
using JetBrains.TeamCity.NUnitCommon;
using JetBrains.TeamCity.NUnitCommon.NUnit;

namespace JetBrains.BuildServer.NUnitLauncher
{
  // The launcher's start: reads its arguments, loads the runner plugin of the NUnit version they name
  // from the folder of that name beside the launcher, and runs it; its result is the exit code.
  public class Program
  {
    private const string INCLUDE = "/category-include:";
    private const string EXCLUDE = "/category-exclude:";
    private const string ADDIN = "/addin:";

    public static int Main(string[] args)
    {
      // Only exactly two arguments with @@ first select the file; `@@ a b` goes to Parse, which
      // takes @@ as the framework.
      NUnitArguments arguments = args.Length == 2 && args[0] == "@@" ? ReadFile(args[1]) : Parse(args);
      if (arguments == null)
      {
        Console.Error.WriteLine("Usage: JetBrains.BuildServer.NUnitLauncher.exe <framework> <platform> <NUnit version> "
          + "[" + INCLUDE + "<list>] [" + EXCLUDE + "<list>] [" + ADDIN + "<list>] <assembly> ...");
        Console.Error.WriteLine("   or: JetBrains.BuildServer.NUnitLauncher.exe @@ <arguments file>");
        return 1;
      }
      // The version string is a folder name beside the launcher, so version V is looked up in the
      // folder V.
      string pluginDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, arguments.NUnitVersion);
      if (!Directory.Exists(pluginDirectory))
      {
        Console.Error.WriteLine("No runner plugin for NUnit version " + arguments.NUnitVersion + ": " + pluginDirectory + " does not exist.");
        return 1;
      }

      ComponentContainer container = new ComponentContainer();
      container.RegisterComponent(new ServiceMessageWriter(Console.Out));
      container.RegisterComponent(new AgentParameters(Environment.GetEnvironmentVariable("TEAMCITY_BUILD_PROPERTIES_FILE")));
      container.RegisterComponent(arguments);
      foreach (string plugin in Directory.GetFiles(pluginDirectory, "*.dll"))
        container.RegisterComponents(Assembly.LoadFrom(plugin));
      // The runner's Run result is returned unchanged as the process exit code.
      return ((ITestRunner) container.GetComponent(typeof(ITestRunner))).PlugableRunner.Run();
    }

    private static NUnitArguments ReadFile(string file)
    {
      using (Stream stream = File.OpenRead(file))
        return (NUnitArguments) new XmlSerializer(typeof(NUnitArguments)).Deserialize(stream);
    }

    private static NUnitArguments Parse(string[] args)
    {
      // Framework, platform and version are positional and required; fewer than three arguments
      // give null and the usage text.
      if (args.Length < 3) return null;
      NUnitArguments arguments = new NUnitArguments(args[2]);
      arguments.Framework = args[0];
      arguments.Platform = args[1];
      NUnitTestArguments test = new NUnitTestArguments();
      ArrayList assemblies = new ArrayList();
      for (int i = 3; i < args.Length; i++)
      {
        // Options may come anywhere after the first three, and a repeated option replaces the
        // earlier list; `F P V /category-include:A,B a.dll /addin:x;y b.dll` gives categories A
        // and B, addins x and y, and assemblies a.dll and b.dll.
        if (args[i].StartsWith(INCLUDE)) test.IncludeCategories = args[i].Substring(INCLUDE.Length).Split(',');
        else if (args[i].StartsWith(EXCLUDE)) test.ExcludeCategories = args[i].Substring(EXCLUDE.Length).Split(',');
        else if (args[i].StartsWith(ADDIN)) arguments.Addins = args[i].Substring(ADDIN.Length).Split(';');
        else assemblies.Add(args[i]);
      }
      // With no assembly given, Parse still returns arguments whose single test has an empty
      // assembly list.
      test.TestAssemblies = (string[]) assemblies.ToArray(typeof(string));
      arguments.Tests = new[] { test };
      return arguments;
    }
  }
}
