using System;
using System.Reflection;

namespace JetBrains.TeamCity.NUnitLauncher {
  public class ExplicitCheckHelper {
    public static bool CheckMethodInfo(MethodInfo methodInfo) {
      return methodInfo == null || !(CheckAttributes(methodInfo) || CheckAttributes(methodInfo.DeclaringType));
    }

    public static bool CheckType(Type type) {
      return !CheckAttributes(type);
    }

    private static bool CheckAttributes(ICustomAttributeProvider methodInfo) {
      if (methodInfo != null) {
        foreach (object o in methodInfo.GetCustomAttributes(false)) {
          if (o.GetType().FullName.StartsWith("NUnit.Framework.ExplicitAttribute")) return true;
        }
      }
      return false;
    }
  }
}
