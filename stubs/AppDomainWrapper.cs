// Stand-in for JetBrains.TeamCity.Utils.AppDomainWrapper (JetBrains' TeamCity utility library, which
// can't be had here): an AppDomain for one test assembly, based in the assembly's folder and given
// its config file, where the launcher's own assemblies still load. Dispose unloads it, up to 10 tries,
// then hands the failure to HandleCannotUnloadDomainException.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using log4net;

namespace JetBrains.TeamCity.Utils
{
  public class AppDomainWrapper : IDisposable
  {
    private static readonly ILog LOG = LogManagerHelper.GetCurrentClassLogger();
    private readonly AppDomain myDomain;

    public AppDomainWrapper(FileInfo assemblyFile, FileInfo configFile)
    {
      AppDomainSetup setup = new AppDomainSetup();
      setup.ApplicationBase = assemblyFile.DirectoryName;
      if (configFile != null) setup.ConfigurationFile = configFile.FullName;
      myDomain = AppDomain.CreateDomain(assemblyFile.Name, null, setup);
      ArrayList directories = new ArrayList();
      foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
      {
        if (assembly.IsDynamic || assembly.Location.Length == 0) continue;
        string directory = Path.GetDirectoryName(assembly.Location);
        if (!directories.Contains(directory)) directories.Add(directory);
      }
      ((AssemblyLocator) CreateInstance(typeof(AssemblyLocator))).Watch((string[]) directories.ToArray(typeof(string)));
    }

    public AppDomain AppDomain
    {
      get { return myDomain; }
    }

    public object CreateInstance(Type type, params object[] args)
    {
      return myDomain.CreateInstanceFromAndUnwrap(type.Assembly.Location, type.FullName, false, BindingFlags.Default, null, args, null, null);
    }

    public void Dispose()
    {
      for (int i = 1; ; i++)
      {
        try
        {
          AppDomain.Unload(myDomain);
          return;
        }
        catch (CannotUnloadAppDomainException e)
        {
          LOG.Warn("AppDomain.Unload failed, try " + i, e);
          if (i < 10) continue;
          HandleCannotUnloadDomainException(e);
          return;
        }
      }
    }

    protected virtual void HandleCannotUnloadDomainException(CannotUnloadAppDomainException e)
    {
      LOG.Error("Failed to unload AppDomain " + myDomain.FriendlyName, e);
    }

    // Lives in the test domain and loads there, from the launcher's folders, what its base folder lacks.
    private class AssemblyLocator : EternalMarshalByRef
    {
      private string[] myDirectories;

      public void Watch(string[] directories)
      {
        myDirectories = directories;
        AppDomain.CurrentDomain.AssemblyResolve += Resolve;
      }

      private Assembly Resolve(object sender, ResolveEventArgs args)
      {
        string file = new AssemblyName(args.Name).Name + ".dll";
        foreach (string directory in myDirectories)
        {
          string path = Path.Combine(directory, file);
          if (File.Exists(path)) return Assembly.LoadFrom(path);
        }
        return null;
      }
    }
  }
}
