/*
 * Runs NUnit tests for the launcher in a separate test AppDomain. Before tests run, SetUpDomain
 * builds the add-in path list and uses a RemoteAddinsLoader created in that domain to register the
 * add-ins there. LoadTest then loads the assembly into the runner. Run builds a filter from
 * include and exclude categories and, when an ordering strategy is given, narrows it through
 * StrategyFilter. MergeResults folds several results into a single root result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Text;
using JetBrains.BuildServer.CommonLoggers.Messages;
using JetBrains.Container;
using JetBrains.TeamCity.NUnitCommon.NUnit;
using JetBrains.TeamCity.Utils;
using log4net;
using NUnit.Core;
using NUnit.Core.Extensibility;
using NUnit.Core.Filters;
using NUnit.Util;

namespace JetBrains.TeamCity.NUnitLauncher
{
  [ComponentImplementation]
  public class NUnitRunner : INUnitRunnerProvider
  {
    private readonly ITextMessage myMessage;
    private readonly NUnitArguments myNUnitArguments;
    private static readonly ILog LOG = LogManagerHelper.GetCurrentClassLogger();

    public NUnitRunner(NUnitArguments nunit, ITextMessage message)
    {
      myNUnitArguments = nunit;
      myMessage = message;
    }

    /// <summary>
    /// Returns null, not an empty filter, when no categories are given, so SetUpFilter can tell "no
    /// filter" apart from "filter".
    /// </summary>
    private static ITestFilter CreateFilter(string[] categories)
    {
      if (categories != null && categories.Length > 0) return new CategoryFilter(categories);
      return null;
    }

    /// <summary>
    /// The package is named after the bare file name, but the assembly path is made absolute
    /// against the current directory. A failed load raises WarningException instead of returning.
    /// </summary>
    public void LoadTest(string testAssembly, string testName, TestRunner runner)
    {
      TestPackage package = new TestPackage(Path.GetFileName(testAssembly), new[] { Path.GetFullPath(testAssembly) });
      if (!runner.Load(package))
        throw new WarningException("Failed to load test assembly " + testAssembly);
    }

    public TestResult Run(TestRunner runner, EventListener logger, NUnitTestArguments args,  ITestOrderingStrategy info)
    {
      ITestFilter filter = SetUpFilter(args);
      // Without category filters, ExplicitAttributeFilter is the default filter.
      if (filter == null) filter = new ExplicitAttributeFilter();
      var eventListener = logger as NUnitEventListener;
      // Only an NUnitEventListener logger is told to skip the first suite. Other listeners are
      // passed through untouched.
      if(eventListener != null)
        eventListener.SetSkipFirstSuite();

      // An ordering filter is added only for a non-empty strategy. A fixture must then pass both
      // the strategy and the category filter.
      if(info != null && !info.IsEmpty)
      {
        ITestFilter orderingFilter = new StrategyFilter(info);
        filter = new AndFilter(orderingFilter, filter);
      }
      
      return runner.Run(logger, filter, false, LoggingThreshold.Off);
    }

    /// <summary>
    /// Folds all child results into one new root built on the first result's test. For example,
    /// three results with 2, 3 and 1 children give one root with 6 children. Other entries are
    /// added as a whole.
    /// </summary>
    public TestResult[] MergeResults(TestResult[] results)
    {
      // Zero or one result needs no merging and is returned unchanged.
      if(results.Length <= 1) return results;

      var firstResult = results[0];
      // Without a first result there is no test to build the root from, so the array is returned
      // as is.
      if(firstResult == null) return results;

      var testInfo = firstResult.Test as TestInfo;
      var result = new TestResult(testInfo);
      foreach(var testResult in results)
      {
        if(testResult != null && testResult.Results != null)
        {
          foreach(TestResult test in testResult.Results)
            result.AddResult(test);
        }
        else result.AddResult(testResult);
      }
      
      return new[] { result };
    }
    
    /// <summary>
    /// Returns the same object unchanged.
    /// </summary>
    public TestResult CopyToLocalDomain(TestResult fromTestsDomain)
    {
      return fromTestsDomain;
    }

    /// <summary>
    /// Combines the category lists. For example, include {A} and exclude {B} gives And(Category A,
    /// Not(Category B)). With only one list that filter alone is used, and with neither the result
    /// is null.
    /// </summary>
    private static ITestFilter SetUpFilter(NUnitTestArguments testElement)
    {
      ITestFilter includeFilter = CreateFilter(testElement.IncludeCategories);
      ITestFilter excludeFilter = CreateFilter(testElement.ExcludeCategories);
      if(excludeFilter != null) excludeFilter = new NotFilter(excludeFilter);

      if(includeFilter != null && excludeFilter != null)
        return new AndFilter(includeFilter, excludeFilter);

      if(includeFilter != null) return includeFilter;
      if(excludeFilter != null) return excludeFilter;

      return null;
    }

    public Type TestRunnerType
    {
      get { return typeof(MyRemoteTestRunner); }
    }

    /// <summary>
    /// Add-in paths are resolved in the current domain, then loaded inside the given domain.
    /// </summary>
    public void SetUpDomain(AppDomain domain)
    {
      LoadAddins(domain, GetAddinsPaths(myNUnitArguments.Addins));
    }

    /// <summary>
    /// The loader is created from this assembly's code base inside the target domain, so add-ins
    /// register in that domain's registry. Each error is reported as a build error message and
    /// logged, then the whole load fails with BuildException.
    /// </summary>
    private void LoadAddins(AppDomain domain, string[] addins)
    {
      LOG.DebugFormat("Loading NUnit addins: {0}", string.Join(" ", addins));
      ObjectHandle handle = domain.CreateInstanceFrom(
        typeof(RemoteAddinsLoader).Assembly.CodeBase,
        typeof(RemoteAddinsLoader).FullName);
      if(handle == null) throw new Exception(string.Format("Failed to create {0} class in tests app domain",  typeof(RemoteAddinsLoader).FullName));
      RemoteAddinsLoader loader = (RemoteAddinsLoader) handle.Unwrap();
      string[] errors = loader.LoadAddins(addins);
      if(errors.Length > 0) {
        StringBuilder sb = new StringBuilder("Errors found while loading addins:\n");
        foreach(string error in errors) {
          sb.Append(error);
          sb.Append("\n");
          myMessage.ErrorMessage(DateTime.Now, error, string.Empty);
        }
        LOG.Error(sb);
        throw new BuildException(sb.ToString());
      }
    }

    private static string[] GetAddinsPaths(string[] addins)
    {
      ArrayList addinsFullPathList = new ArrayList(addins);

      // nunit.core.extensions.dll is picked up from the launcher's own directory when it exists
      // there.
      string explicitExtensionsAssembly = Path.Combine(AssemblyHelper.GetDirectoryName(typeof(NUnitRunner).Assembly), "nunit.core.extensions.dll");
      if(File.Exists(explicitExtensionsAssembly)) {
        LOG.DebugFormat("Added explicit extension from {0}", explicitExtensionsAssembly);
        addinsFullPathList.Add(explicitExtensionsAssembly);
      }
      return GetAddinsFullPath(addinsFullPathList);
    }

    private static string[] GetAddinsFullPath(IEnumerable addins)
    {
      ArrayList addinsFullPathList = new ArrayList();

      foreach(string addin in addins) {
        // Path.Combine keeps an already rooted path, such as the extensions assembly, and resolves
        // relative add-in paths against the current directory.
        string fullPath = Path.Combine(Directory.GetCurrentDirectory(), addin);
        // One missing add-in aborts the whole load.
        if(!File.Exists(fullPath)) {
          LOG.ErrorFormat("Can't find {0}", fullPath);
          throw new BuildException("Can't find NUnit addin " + fullPath);
        }
        LOG.DebugFormat("NUnit addin {0} -> {1}", addin, fullPath);
        addinsFullPathList.Add(fullPath);
      }
      return (string[])addinsFullPathList.ToArray(typeof(string));
    }
  }

  /// <summary>
  /// Runs inside the test domain and returns errors as strings rather than throwing, so the caller
  /// sees every failed add-in at once.
  /// </summary>
  [Serializable]
  public class RemoteAddinsLoader : EternalMarshalByRef
  {
    public string[] LoadAddins(string[] addins)
    {
      ArrayList errors = new ArrayList();

      IAddinRegistry addinRegistry = GetAddinRegistry();
      if(addinRegistry == null) return new[] {"Can't create NUnit AddinRegistry"};

      // Every add-in directory is registered before any add-in loads, so assemblies they reference
      // from those directories can be resolved.
      AssemblyResolver resolver = new AssemblyResolver();
      foreach(String addin in addins) {
        resolver.AddDirectory(Path.GetDirectoryName(addin));
      }

      // load all addins (types with NUnitAddin attribute)
      foreach(string addin in addins)
      {
        Assembly assembly;
        try
        {
          assembly = Assembly.LoadFrom(addin);
        }
        catch (Exception e)
        {
          errors.Add(string.Format("Can't load extension {0}: {1}", addin, e));
          // A failed assembly load is recorded and the next add-in is still tried.
          continue;
        }
        try
        {
          int addinsFound = 0;
          foreach (Type type in assembly.GetExportedTypes()) {
            // Only exported types carrying exactly one NUnitAddinAttribute, declared directly on
            // the type, are registered.
            if(type.GetCustomAttributes(typeof (NUnitAddinAttribute), false).Length == 1) {
              Addin a = new Addin(type);
              addinRegistry.Register(a);
              addinsFound++;
            }
          }
          // An assembly with no add-in types counts as an error, reported with the running NUnit
          // version.
          if(addinsFound == 0)
            errors.Add(string.Format(@"No addins (types decorated with NUnitAddinAttribute) found in {0}.Possible causes: wrong assembly path or assembly linked with different NUnit version (current NUnit version {1}).",
              addin, typeof(NUnitAddinAttribute).Assembly.GetName().Version));
        }
        catch (Exception e)
        {
          errors.Add(string.Format("Exception thrown while loading extension {0}: {1}", addin, e));
        }
      }
      return (string[])errors.ToArray(typeof(string));
    }

    /// <summary>
    /// When the host has no registry, a new one is added as a service and stored in domain data
    /// under "AddinRegistry". The host is then read again, and a null there makes LoadAddins report
    /// an error.
    /// </summary>
    private static IAddinRegistry GetAddinRegistry()
    {
      if(NUnit.Core.CoreExtensions.Host.AddinRegistry == null) {
        // First create services
        ServiceManager.Services.AddService(new AddinRegistry());
        AppDomain.CurrentDomain.SetData("AddinRegistry", Services.AddinRegistry);
      }
      return NUnit.Core.CoreExtensions.Host.AddinRegistry;
    }
  }


  /// <summary>
  /// Filters only at fixture level: a fixture runs if the strategy accepts its full name, and every
  /// other test node passes. Match and Pass give the same answer.
  /// </summary>
  [Serializable]
  public class StrategyFilter : ITestFilter
  {
    private readonly ITestOrderingStrategy myStrategy;

    public StrategyFilter(ITestOrderingStrategy strategy)
    {
      myStrategy = strategy;
    }

    public bool IsEmpty
    {
      get { return myStrategy.IsEmpty; }
    }

    public bool Match(ITest test)
    {
      return MatchName(test);
    }

    public bool Pass(ITest test)
    {
      return MatchName(test);
    }

    private bool MatchName(ITest test)
    {
      if (test is TestFixture)
        return myStrategy.RunClass(test.TestName.FullName);
      return true;
    }
  }

  /// <summary>
  /// Adds nothing to RemoteTestRunner. It is the type TestRunnerType reports for the test domain.
  /// </summary>
  public class MyRemoteTestRunner : RemoteTestRunner
  {
  }
}
