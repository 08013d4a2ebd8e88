/*
 * Detects NUnit's Explicit attribute by the attribute's type name rather than by its type, so this
 * code needs no reference to the NUnit framework assembly.
 */
using System;
using System.Reflection;

namespace JetBrains.TeamCity.NUnitLauncher {
  public class ExplicitCheckHelper {
    public static bool CheckMethodInfo(MethodInfo methodInfo) {
      // A true result means the method may run: either the method is null, or neither the method
      // nor its declaring type carries Explicit.
      return methodInfo == null || !(CheckAttributes(methodInfo) || CheckAttributes(methodInfo.DeclaringType));
    }

    public static bool CheckType(Type type) {
      return !CheckAttributes(type);
    }

    private static bool CheckAttributes(ICustomAttributeProvider provider) {
      if (provider != null) {
        foreach (object o in provider.GetCustomAttributes(false)) {
          if (o.GetType().FullName.StartsWith("NUnit.Framework.ExplicitAttribute")) return true;
        }
      }
      return false;
    }
  }
}
