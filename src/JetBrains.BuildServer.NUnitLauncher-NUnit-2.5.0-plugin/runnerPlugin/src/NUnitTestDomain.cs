/*
 * Hosts a test assembly in its own application domain through the AppDomainWrapper base. It also
 * decides what happens when that domain cannot be unloaded. The build parameter
 * teamcity.agent.dotNet.nunit.appDomainUnloadFailed chooses among three outcomes: block forever
 * for a debugger, report the failure as a failed pseudo-test, or log two warnings.
 * CreateTestRunner instantiates an NUnit TestRunner type through the base class.
 */
using System;
using System.IO;
using System.Threading;
using JetBrains.BuildServer.CommonLoggers;
using JetBrains.BuildServer.CommonLoggers.Messages;
using JetBrains.TeamCity.Utils;
using NUnit.Core;

namespace JetBrains.TeamCity.NUnitLauncher
{
  public class NUnitTestDomain : AppDomainWrapper
  {
    private readonly ITextMessage myMessage;
    private readonly ITestMessage myTestMessage;
    private readonly IAgentUtil myUtil;
    private readonly String myAssemblyFile;

    public NUnitTestDomain(FileInfo assemblyFile, FileInfo configFile, ITextMessage message, ITestMessage testMessage, IAgentUtil util) : base(assemblyFile, configFile)
    {
      myAssemblyFile = assemblyFile.FullName;
      myMessage = message;
      myTestMessage = testMessage;
      myUtil = util;
    }

    /// <summary>
    /// The base handler always runs first; the parameter value only adds the reporting below.
    /// </summary>
    protected override void HandleCannotUnloadDomainException(CannotUnloadAppDomainException e)
    {
      base.HandleCannotUnloadDomainException(e);
      String value = myUtil.GetBuildParameter("teamcity.agent.dotNet.nunit.appDomainUnloadFailed");
      // A missing parameter becomes the empty string and falls to the default branch. Lower-casing
      // makes "Hung" or "ASTEST" match as well.
      value = value == null? "" : value.ToLower();
      switch (value)
      {
        case "hung":
          // Never returns. A debug message is posted and flushed every 3 seconds until the process
          // is stopped externally.
          while (true)
          {
            myMessage.Message(DateTime.Now, "Failed to unload app domain is hunged. Waiting for debugger.", Status.DEBUG);
            myMessage.FlushAndWait();
            Thread.Sleep(3*1000);
          }
        case "astest":
          myMessage.Message(DateTime.Now, ExceptionFormatter.FormatExceptionWithMessage(e), Status.WARNING);
          // For an assembly file ".../Tests.dll" the pseudo-test is named
          // "AppDomain.Unload(Tests.dll)", so the failure appears as a failed test in the results.
          String testName = "AppDomain.Unload(" + Path.GetFileName(myAssemblyFile) + ")";
          myTestMessage.OpenTestBlock(DateTime.Now, testName);
          myTestMessage.TestProblemMessage(DateTime.Now, testName, "Failed to unload AppDomain within 10 tries.", ExceptionFormatter.FormatExceptionWithMessage(e));
          myTestMessage.CloseTestBlock(DateTime.Now, testName);
          break;
        default:
          // Default branch: two warnings, a short one naming the assembly file and one with the
          // full exception, and no test failure.
          String message = String.Format("AppDomain.Unload failed for assembly '{0}' within 10 tries.", Path.GetFileName(myAssemblyFile));
          myMessage.Message(DateTime.Now, message, Status.WARNING);
          myMessage.Message(DateTime.Now, ExceptionFormatter.FormatExceptionWithMessage(e), Status.WARNING);
          break;
      }

    }

    /// <summary>
    /// Throws InvalidCastException if the given type is not a TestRunner.
    /// </summary>
    public TestRunner CreateTestRunner(Type testRunner)
    {
      return (TestRunner) CreateInstance(testRunner);
    }
  }
}
