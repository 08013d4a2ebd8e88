/*
 * Builds a new DisposeOneAssembly step for one AssemblyTest on each call, passing along the shared
 * message sink, status reporter and run arguments held by ActionFactoryBase.
 */
using JetBrains.BuildServer.CommonLoggers.Messages;
using JetBrains.Container;
using JetBrains.TeamCity.NUnitCommon.Arguments;

namespace JetBrains.TeamCity.NUnitLauncher
{
  [ComponentImplementation]
  public class DisposeOneAssemblyActionFactory : ActionFactoryBase
  {
    public DisposeOneAssemblyActionFactory(ITextMessage message, ITestRunArguments testArgs, IBuildStatusServiceMessage errorReporter) : base(message, testArgs, errorReporter)
    {
    }

    public DisposeOneAssembly Create(AssemblyTest test)
    {
      return new DisposeOneAssembly(myMessage, myErrorReporter, myTestArgs, test);
    }
  }
}
