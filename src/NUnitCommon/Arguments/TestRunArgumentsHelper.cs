using System.IO;
using System.Xml.Serialization;

namespace JetBrains.TeamCity.NUnitCommon.Arguments
{
  public static class TestRunArgumentsHelper
  {
    // The arguments as they would stand in the launcher's arguments file.
    public static string ToString(ITestRunArguments arguments)
    {
      StringWriter text = new StringWriter();
      new XmlSerializer(arguments.GetType()).Serialize(text, arguments);
      return text.ToString();
    }
  }
}
