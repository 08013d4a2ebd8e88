/*
 * Sample NUnit fixtures that give a launcher mixed outcomes: passing, failing, ignored and
 * explicit tests, categories to filter on, a config read, an exception on another thread, a
 * self-unloading AppDomain, and an add-in that installs nothing yet reports success.
 */
using System;
using System.Configuration;
using System.Threading;
using NUnit.Core.Extensibility;
using NUnit.Framework;

namespace Sample
{
  [TestFixture]
  public class Passing
  {
    [Test, Category("Fast")]
    public void WritesOutput()
    {
      Console.WriteLine("Hello from the sample");
    }

    [Test, Category("Slow")]
    public void ReadsConfig()
    {
      // Passes only when the run loads a config file whose appSettings map sample to this exact
      // text.
      Assert.AreEqual("from the config file", ConfigurationManager.AppSettings["sample"]);
    }

    [Test, Explicit]
    public void ExplicitTest()
    {
    }
  }

  [TestFixture]
  public class Failing
  {
    [Test]
    public void Fails()
    {
      Assert.AreEqual(1, 2, "one is not two");
    }

    [Test, Ignore("not ready")]
    public void Ignored()
    {
    }
  }

  [TestFixture, Explicit]
  public class ExplicitFixture
  {
    [Test, Category("Unhandled")]
    public void ThrowsOnAThread()
    {
      // The exception is raised on the worker thread, outside the test method's own call stack.
      Thread thread = new Thread(delegate() { throw new InvalidOperationException("thrown on a thread"); });
      thread.Start();
      thread.Join();
    }

    // Mono then refuses the launcher's AppDomain.Unload: the domain is already being unloaded.
    [Test, Category("Unload")]
    public void UnloadsItsDomain()
    {
      AppDomain.Unload(AppDomain.CurrentDomain);
    }
  }

  [NUnitAddin]
  public class SampleAddin : IAddin
  {
    public bool Install(IExtensionHost host)
    {
      return true;
    }
  }
}
