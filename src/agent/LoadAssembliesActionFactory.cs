/*
 * Produces InitAssemblyAction steps, giving each one the shared list to fill, the assembly file to
 * create a test for and that file's arguments, together with the AssemblyTestFactory and the
 * shared services.
 */
using System.Collections;
using JetBrains.BuildServer.CommonLoggers.Messages;
using JetBrains.Container;
using JetBrains.TeamCity.NUnitCommon.Arguments;
using JetBrains.TeamCity.NUnitCommon.NUnit;

namespace JetBrains.TeamCity.NUnitLauncher
{
  [ComponentImplementation]
  public class LoadAssembliesActionFactory : ActionFactoryBase
  {
    private readonly AssemblyTestFactory myFactory;
    /// <summary>
    /// Holds the same reporter as the inherited myErrorReporter; CreateAction passes this copy.
    /// </summary>
    private readonly IBuildStatusServiceMessage errorReporter;

    public LoadAssembliesActionFactory(ITextMessage message, ITestRunArguments testArgs, AssemblyTestFactory factory, IBuildStatusServiceMessage errorReporter) : base(message, testArgs, errorReporter)
    {
      myFactory = factory;
      this.errorReporter = errorReporter;
    }

    public InitAssemblyAction CreateAction(ArrayList assemblies, string assemblyFile, NUnitTestArguments args)
    {
      return new InitAssemblyAction(myMessage, errorReporter, myTestArgs, args, assemblyFile, myFactory, assemblies);
    }
  }
}
