/*
 * Holds everything one launcher run needs, either read by XmlSerializer from the arguments file or
 * filled by the launcher's parser, and is registered as the run's arguments. Load copies another
 * ITestRunArguments into it and reports whether it names anything to run.
 */
using System.Xml.Serialization;
using JetBrains.TeamCity.NUnitCommon.Arguments;

namespace JetBrains.TeamCity.NUnitCommon.NUnit
{
  // The arguments of a run for one NUnit runner plugin; the root element of the launcher's arguments file.
  public class NUnitArguments : ITestRunArguments
  {
    /// <summary>
    /// XmlSerializer needs this parameterless constructor to build the object from the file.
    /// </summary>
    public NUnitArguments()
    {
    }

    public NUnitArguments(string nunitVersion)
    {
      NUnitVersion = nunitVersion;
    }

    [XmlAttribute]
    public string NUnitVersion { get; set; }

    [XmlAttribute]
    public string Framework { get; set; }

    [XmlAttribute]
    public string Platform { get; set; }

    [XmlAttribute]
    public bool HaltOnError { get; set; }

    [XmlAttribute]
    public bool HaltOnFirstFailure { get; set; }

    [XmlAttribute]
    public bool HaltOnFailureAtEnd { get; set; }

    [XmlElement("Test")]
    public NUnitTestArguments[] Tests { get; set; }

    [XmlElement("Addin")]
    public string[] Addins { get; set; }

    [XmlElement("Formatter")]
    public NUnitFormatter[] Formatters { get; set; }

    // Takes the run's arguments; null when they name no test assembly.
    public NUnitArguments Load(ITestRunArguments arguments)
    {
      Framework = arguments.Framework;
      Platform = arguments.Platform;
      HaltOnError = arguments.HaltOnError;
      HaltOnFirstFailure = arguments.HaltOnFirstFailure;
      HaltOnFailureAtEnd = arguments.HaltOnFailureAtEnd;
      // Missing tests or addins become empty arrays, so the loop below never meets null;
      // NUnitVersion is not copied and keeps its value.
      Tests = arguments.Tests ?? new NUnitTestArguments[0];
      Addins = arguments.Addins ?? new string[0];
      Formatters = arguments.Formatters;
      foreach (NUnitTestArguments test in Tests)
      {
        // One test with at least one assembly is enough; a run whose only test has an empty or
        // missing assembly list yields null.
        if (test.TestAssemblies != null && test.TestAssemblies.Length > 0) return this;
      }
      return null;
    }
  }
}
