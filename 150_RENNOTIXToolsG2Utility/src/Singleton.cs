/*
 * Base for sealed singletons: the instance is built by reflection through the derived type's
 * private parameterless constructor on first access to Instance, via the nested class's static
 * constructor, which the runtime runs once.
 */
using System;
using System.Reflection;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility {
  public abstract class Singleton<T> where T : Singleton<T> {

    public static T Instance { get { return InternalInstance.Instance; } }

    protected Singleton() {}

    private sealed class InternalInstance {

      internal static readonly T Instance;

      static InternalInstance() {
        Instance = CreateInstance();
      }

      private static T CreateInstance() {

        // Example: sealed class Config : Singleton<Config> { private Config() {} } passes both
        // checks.
        G2Debug.Assert((typeof(T).Attributes & TypeAttributes.Sealed) == TypeAttributes.Sealed,
            "Singleton class " + typeof(T).Name + " must be declared sealed.");

        var constructorInfo = typeof(T).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);

        G2Debug.Assert(constructorInfo != null && (constructorInfo.Attributes & MethodAttributes.Private) == MethodAttributes.Private,
            "Singleton class " + typeof(T).Name + " must have a private parameterless constructor.");

        return (T)constructorInfo.Invoke(null);

      }
    }
  }
}
