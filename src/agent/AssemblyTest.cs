/*
 * Takes one test assembly through a load, run and dispose cycle. LoadTestDomain builds a separate
 * NUnitTestDomain with the assembly's config, sets it up through the runner provider and loads the
 * tests. Run executes them with an output capturer attached and keeps a copy of each result.
 * TestResults merges everything kept. Dispose releases the domain and clears the runner, so the
 * same instance can be loaded again for the next ordering phase.
 */
using System;
using System.Collections;
using JetBrains.BuildServer.CommonLoggers;
using JetBrains.BuildServer.CommonLoggers.Messages;
using JetBrains.BuildServer.CommonLoggers.Util;
using JetBrains.Container;
using JetBrains.TeamCity.NUnitCommon;
using JetBrains.TeamCity.NUnitCommon.NUnit;
using JetBrains.TeamCity.Utils;
using log4net;
using NUnit.Core;

namespace JetBrains.TeamCity.NUnitLauncher {
  public class AssemblyTest : DisposableHandler {
    /// <summary>
    /// Set to true only at the end of a load that threw nothing; Run does nothing while it is
    /// false.
    /// </summary>
    private bool myLoaded = false;
    private readonly INUnitRunnerProvider myProvider;
    private readonly NUnitTestArguments myTestElement;
    private readonly string myAssemblyFile;
    private readonly ITextMessage myMessage;
    private NUnitTestDomain myTestDomain;
    private TestRunner myTestRunner;
    /// <summary>
    /// Holds one entry per Run call and is not cleared by Dispose, so a run in each ordering phase
    /// adds its own result.
    /// </summary>
    private readonly ArrayList myTestResults = new ArrayList();
    private readonly ITestMessage myTestMessage;
    private readonly IAgentUtil myUtil;

    public AssemblyTest(INUnitRunnerProvider provider, string assemblyFile, NUnitTestArguments testElement, ITextMessage message, ITestMessage testMessage, IAgentUtil util) {
      myAssemblyFile = assemblyFile;
      myTestMessage = testMessage;
      // Wrapped in SerializableTextMessage because this sink is handed into the test domain below.
      myMessage = new SerializableTextMessage(message);
      myProvider = provider;
      myTestElement = testElement;
      myUtil = util;
    }


    public NUnitTestArguments TestElement {
      get { return myTestElement; }
    }

    public string AssemblyFile {
      get { return myAssemblyFile; }
    }

    public void LoadTestDomain() {
      myLoaded = false;
      // A second load without Dispose in between is refused, since the earlier domain would
      // otherwise be dropped without being disposed.
      if (myTestDomain != null || myTestRunner != null)
        throw new InvalidOperationException("Runner should be disposed or not loaded before loading");

      // The fallback config path is the assembly path with .config appended, e.g. Tests.dll gives
      // Tests.dll.config.
      myTestDomain = new NUnitTestDomain(FileUtil.From(myAssemblyFile), FileUtil.From(myTestElement.AppConfigFile, myAssemblyFile + ".config"),
        myMessage, myTestMessage, myUtil);
      // Registered so that Dispose, through DisposableHandler, disposes the domain.
      RegisterDisposable(myTestDomain);
      myProvider.SetUpDomain(myTestDomain.AppDomain);
      RemoteUnhandledExceptionLogger.StartLogging(myTestDomain.AppDomain, new ErrorLoggerImpl(myMessage));
      myTestRunner = myTestDomain.CreateTestRunner(myProvider.TestRunnerType);
      myProvider.LoadTest(myAssemblyFile, myTestElement.TestName, myTestRunner);
      LOG.DebugFormat("Test assembly {0} loaded", myAssemblyFile);
      myLoaded = true;
    }

    public void Run(NUnitEventListener listener, ITestOrderingStrategy strategy) {
      if (!myLoaded) return;
      using (StandardOutputsCapturer capturer = (StandardOutputsCapturer)myTestDomain.CreateInstance(typeof(StandardOutputsCapturer), myMessage))
      using (listener.SetCapturer(capturer)) {
        TestResult testResult = myProvider.Run(myTestRunner, listener, myTestElement, strategy);
    	// Each result passes through the provider's CopyToLocalDomain before it is kept, and kept
    	// results outlive Dispose.
    	myTestResults.Add(myProvider.CopyToLocalDomain(testResult));
      }
    }

    public TestResult[] TestResults {
      get {      
        // Merging is left to the provider; if Run never completed, it receives an empty array.
        return myProvider.MergeResults((TestResult[]) myTestResults.ToArray(typeof(TestResult)));
      }
    }

    public override void Dispose() {
      // Clearing the fields after base.Dispose lets the null check in LoadTestDomain pass, so a
      // fresh domain can be built for the next phase.
      myLoaded = false;
      base.Dispose();
      myTestDomain = null;
      myTestRunner = null;
    }

    private static readonly ILog LOG = LogManagerHelper.GetCurrentClassLogger();
  }
}
