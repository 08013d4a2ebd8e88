using System.Xml.Serialization;

namespace JetBrains.TeamCity.NUnitCommon.NUnit
{
  public enum FormatterType
  {
    XML,
    PLAIN
  }

  // A report of the results: to `<result name>-results<Extension>` in OutputDirectory when UseFile, else to the build log.
  public class NUnitFormatter
  {
    [XmlAttribute]
    public FormatterType Type { get; set; }

    [XmlAttribute]
    public bool UseFile { get; set; }

    [XmlAttribute]
    public string Extension { get; set; }

    [XmlAttribute]
    public string OutputDirectory { get; set; }
  }
}
