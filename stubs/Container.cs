// Stand-in for JetBrains.Container, JetBrains' component container, which can't be had here.
// ComponentContainer builds every [ComponentImplementation] class it is given by constructor
// injection, one instance a type: an interface or base class is answered by its one implementation,
// an array parameter by all registered implementations of its element type (possibly none).
// Instances registered with RegisterComponent answer first, the newest first; the container
// registers itself as IContainer.
using System;
using System.Collections;
using System.Reflection;

namespace JetBrains.Container
{
  [AttributeUsage(AttributeTargets.Class)]
  public class ComponentImplementationAttribute : Attribute
  {
  }

  public interface IContainer
  {
    void RegisterComponent(object component);
    object GetComponent(Type type);
  }

  public class ComponentContainer : IContainer
  {
    private readonly ArrayList myInstances = new ArrayList();
    private readonly ArrayList myImplementations = new ArrayList();

    public ComponentContainer()
    {
      RegisterComponent(this);
    }

    public void RegisterComponent(object component)
    {
      myInstances.Insert(0, component);
    }

    public void RegisterComponents(Assembly assembly)
    {
      foreach (Type type in assembly.GetTypes())
      {
        if (type.IsDefined(typeof(ComponentImplementationAttribute), false)) myImplementations.Add(type);
      }
    }

    public object GetComponent(Type type)
    {
      foreach (object instance in myInstances)
      {
        if (type.IsInstanceOfType(instance)) return instance;
      }
      ArrayList implementations = FindImplementations(type);
      if (implementations.Count != 1)
        throw new InvalidOperationException(string.Format("Found {0} implementations of {1}", implementations.Count, type));
      return Create((Type) implementations[0]);
    }

    private ArrayList FindImplementations(Type type)
    {
      ArrayList implementations = new ArrayList();
      foreach (Type implementation in myImplementations)
      {
        if (!implementation.IsAbstract && type.IsAssignableFrom(implementation)) implementations.Add(implementation);
      }
      return implementations;
    }

    private object Create(Type type)
    {
      ConstructorInfo constructor = type.GetConstructors()[0];
      ParameterInfo[] parameters = constructor.GetParameters();
      object[] args = new object[parameters.Length];
      for (int i = 0; i < parameters.Length; i++)
      {
        Type parameterType = parameters[i].ParameterType;
        args[i] = parameterType.IsArray ? GetAll(parameterType.GetElementType()) : GetComponent(parameterType);
      }
      object component = constructor.Invoke(args);
      RegisterComponent(component);
      return component;
    }

    private Array GetAll(Type type)
    {
      foreach (Type implementation in FindImplementations(type)) GetComponent(implementation);
      ArrayList all = new ArrayList();
      foreach (object instance in myInstances)
      {
        if (type.IsInstanceOfType(instance)) all.Add(instance);
      }
      return all.ToArray(type);
    }
  }
}
