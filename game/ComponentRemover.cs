#pragma warning disable 

using UnityEngine;
using AM;
using System;
using System.Reflection;

public class ComponentRemover : MonoBehaviour
{
    [SerializeField] [TypeProperty(BaseType = typeof(Component))]
    private string m_componentType;

    /// <summary>
    /// Searches only the assemblies referenced by the executing assembly, not the executing
    /// assembly itself; returns null for null, empty or unfound names.
    /// </summary>
    public Type GetTypeFromExecutingAssembly(string typeName)
    {
        if (string.IsNullOrEmpty(typeName))
        {
            return null;
        }

        AssemblyName[] loadedAssemblies = Assembly.GetExecutingAssembly().GetReferencedAssemblies();
        foreach (var assemblyName in loadedAssemblies)
        {
            var assembly = Assembly.Load(assemblyName);
            if (assembly == null) { continue; }

            var type = assembly.GetType(typeName);
            if (type != null) { return type; }
        }
        return null;
    }
}
