using System;

namespace AM
{
    /// <summary>
    /// Names the prefab a Singleton&lt;T&gt; is created from. The path is an asset path; the prefab
    /// is loaded with Resources.Load after ResourcesHelper.ToResourcePath.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticPrefabAttribute : Attribute
    {
        public string PrefabPath { get; private set; }

        public StaticPrefabAttribute(string prefabPath)
        {
            PrefabPath = prefabPath;
        }
    }
}
