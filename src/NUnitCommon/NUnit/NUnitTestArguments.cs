/*
 * One test of a run: its assemblies and category filters are repeated elements, and its options
 * are attributes.
 */
using System.Xml.Serialization;

namespace JetBrains.TeamCity.NUnitCommon.NUnit
{
  // One test element: its assemblies and how to run them.
  public class NUnitTestArguments
  {
    [XmlElement("Assembly")]
    public string[] TestAssemblies { get; set; }

    /// <summary>
    /// Each category is its own element; on the command line they come from one comma-separated
    /// option.
    /// </summary>
    [XmlElement("IncludeCategory")]
    public string[] IncludeCategories { get; set; }

    [XmlElement("ExcludeCategory")]
    public string[] ExcludeCategories { get; set; }

    [XmlAttribute]
    public string TestName { get; set; }

    [XmlAttribute]
    public string AppConfigFile { get; set; }

    [XmlAttribute]
    public bool HaltOnFailure { get; set; }
  }
}
