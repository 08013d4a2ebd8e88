// Stand-in for the build parameters of JetBrains.BuildServer.CommonLoggers (JetBrains' TeamCity
// agent libraries, which can't be had here). TeamCity hands a build's parameters to its processes
// in the Java properties file that TEAMCITY_BUILD_PROPERTIES_FILE names: `name=value` a line,
// `#` or `!` comments, backslash escapes. AgentParameters reads that file; with none, no parameter is set.
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace JetBrains.BuildServer.CommonLoggers
{
  public interface IAgentParameters
  {
    string GetBuildParameter(string name);
  }

  public interface IAgentUtil : IAgentParameters
  {
  }

  public class AgentParameters : IAgentUtil
  {
    private readonly Hashtable myParameters = new Hashtable();

    public AgentParameters(string propertiesFile)
    {
      if (propertiesFile == null) return;
      foreach (string line in File.ReadAllLines(propertiesFile))
      {
        string text = line.TrimStart();
        if (text.Length == 0 || text[0] == '#' || text[0] == '!') continue;
        StringBuilder name = new StringBuilder();
        StringBuilder value = null;
        // Unlike Java properties, a line ending in a backslash is not continued onto the next
        // line. Whitespace alone also doesn't end the name: only the first unescaped '=' or ':'
        // does.
        for (int i = 0; i < text.Length; i++)
        {
          char c = text[i];
          if (c == '\\' && i + 1 < text.Length) c = Unescape(text, ref i);
          else if (value == null && (c == '=' || c == ':'))
          {
            value = new StringBuilder();
            continue;
          }
          (value ?? name).Append(c);
        }
        myParameters[name.ToString().Trim()] = value == null ? string.Empty : value.ToString().TrimStart();
      }
    }

    private static char Unescape(string text, ref int i)
    {
      char c = text[++i];
      switch (c)
      {
        case 't': return '\t';
        case 'n': return '\n';
        case 'r': return '\r';
        case 'f': return '\f';
        case 'u':
          i += 4;
          return (char) Convert.ToInt32(text.Substring(i - 3, 4), 16);
      }
      return c;
    }

    public string GetBuildParameter(string name)
    {
      return (string) myParameters[name];
    }
  }
}
