using System;

namespace AM
{
    /// <summary>
    /// Names the scene asset that goes with a class's [StaticPrefab] prefab.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticPrefabSceneAttribute : Attribute
    {
        public string ScenePath { get; private set; }

        public StaticPrefabSceneAttribute(string scenePath)
        {
            ScenePath = scenePath;
        }
    }
}
