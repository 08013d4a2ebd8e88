/*
 * Acts as the in-process entry point of the NUnit runner plugin. It derives the plugin name from
 * the folder its own assembly sits in and loads the NUnit arguments for that plugin. Run registers
 * those arguments in the container and then resolves and runs an NUnitRunnerBase. Run turns the
 * outcome into an exit code, reporting failures to the build log and to standard error.
 */
using System;
using System.IO;
using JetBrains.BuildServer.CommonLoggers.Messages;
using JetBrains.Container;
using JetBrains.TeamCity.NUnitCommon;
using JetBrains.TeamCity.NUnitCommon.Arguments;
using JetBrains.TeamCity.NUnitCommon.NUnit;
using JetBrains.TeamCity.Utils;
using log4net;

namespace JetBrains.TeamCity.NUnitLauncher
{
  [ComponentImplementation]
  public class NUnitTestRunnerImpl : ITestRunner, IPlugableTestRunner
  {

    private static readonly ILog LOG = LogManager.GetLogger(typeof (NUnitTestRunnerImpl));

    private readonly ITestRunArguments myArguments;
    private readonly NUnitArguments myNUnitArguments;
    private readonly string myPluginName;
    private readonly IContainer myContainer;
    private readonly ITextMessage myMessage;

    public NUnitTestRunnerImpl(ITestRunArguments arguments, IContainer container, ITextMessage message) 
    {
      myArguments = arguments;
      myMessage = message;
      myContainer = container;
      // The plugin name is the name of the directory holding this assembly; an assembly at
      // ".../plugins/myRunner/x.dll" gives "myRunner".
      myPluginName = Path.GetFileName(Path.GetDirectoryName(new Uri(GetType().Assembly.CodeBase).LocalPath));
      myNUnitArguments = new NUnitArguments(myPluginName).Load(arguments);
    }

    /// <summary>
    /// Exit codes: -1 when no NUnit arguments could be loaded, 0 when the runner returned true, 1
    /// when it returned false, and 2 when running threw.
    /// </summary>
    public int Run()
    {
      if (myNUnitArguments == null)
      {
        LOG.Error("Failed to start tests without parameters.");
        Console.Error.WriteLine("Failed to start tests without parameters.");
        if (LOG.IsDebugEnabled) LOG.Debug(TestRunArgumentsHelper.ToString(myArguments));
        return -1;
      }

      myMessage.Message(DateTime.Now, "Start TeamCity NUnit Test Runner", Status.NORMAL);
      // Must precede GetComponent so that the resolved runner and its dependencies can receive
      // these arguments from the container.
      myContainer.RegisterComponent(myNUnitArguments);
      try
      {
        NUnitRunnerBase runner = (NUnitRunnerBase) myContainer.GetComponent(typeof (NUnitRunnerBase));
        return runner.Run() ? 0 : 1;
      }
      catch (Exception ex)
      {
        LOG.Error("Exception while running the test", ex);
        myMessage.ErrorMessage(DateTime.Now, "Test runner failed with internal error", ExceptionFormatter.FormatExceptionWithMessage(ex));
        Console.Error.WriteLine(ExceptionFormatter.FormatExceptionWithMessage(ex));
        return 2;
      }


    }

    /// <summary>
    /// This runner runs tests inside the current process, so it offers itself as the pluggable
    /// runner and no process runner.
    /// </summary>
    public IPlugableTestRunner PlugableRunner
    {
      get { return this; }
    }

    public IProcessTestRunner ProcessRunner
    {
      get { return null; }
    }
  }
}
