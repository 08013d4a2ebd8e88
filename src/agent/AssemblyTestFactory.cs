/*
 * Creates AssemblyTest instances for a given assembly file and argument set, supplying the runner
 * provider, message sinks and agent utility received at construction.
 */
using JetBrains.BuildServer.CommonLoggers;
using JetBrains.BuildServer.CommonLoggers.Messages;
using JetBrains.Container;
using JetBrains.TeamCity.NUnitCommon.NUnit;

namespace JetBrains.TeamCity.NUnitLauncher {
  [ComponentImplementation]
  public class AssemblyTestFactory {
    private readonly ITextMessage myMessage;
    private readonly INUnitRunnerProvider myProvider;
    private readonly ITestMessage myTestMessage;
    private readonly IAgentUtil myUtil;

    public AssemblyTestFactory(ITextMessage message, INUnitRunnerProvider provider, ITestMessage testMessage, IAgentUtil util) {
      myMessage = message;
      myTestMessage = testMessage;
      myProvider = provider;
      myUtil = util;
    }

    /// <summary>
    /// The returned test is not loaded yet; Run does nothing on it until LoadTestDomain has
    /// succeeded.
    /// </summary>
    public AssemblyTest CreateLoaded(NUnitTestArguments args, string assemblyFile) {
      return new AssemblyTest(myProvider, assemblyFile, args, myMessage, myTestMessage, myUtil);
    }
  }
}
