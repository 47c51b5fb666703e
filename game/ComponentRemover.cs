/*
 * Resolves a type name to a Type by searching the executing assembly, then each assembly it
 * directly references in turn, returning the first match.
 */
#pragma warning disable 

using UnityEngine;
using AM;
using System;
using System.Reflection;

public class ComponentRemover : MonoBehaviour
{
    /// <summary>
    /// The component type is kept as a name string, which GetTypeFromExecutingAssembly can turn
    /// back into a Type.
    /// </summary>
    [SerializeField] [TypeProperty(BaseType = typeof(Component))]
    private string m_componentType;

    /// <summary>
    /// Searches the executing assembly, then the assemblies it references; returns null for null,
    /// empty or unfound names.
    /// </summary>
    public Type GetTypeFromExecutingAssembly(string typeName)
    {
        if (string.IsNullOrEmpty(typeName))
        {
            return null;
        }

        // Assembly.GetType needs the namespace-qualified full name, so a bare class name matches
        // only types outside any namespace.
        var ownType = Assembly.GetExecutingAssembly().GetType(typeName);
        if (ownType != null) { return ownType; }

        // Only direct references are searched; a type in an assembly reached only through another
        // reference is not found.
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
