using System;
using System.Collections.ObjectModel;
using UnityEngine;

namespace AM.BuildSystem {
    /// <summary>
    /// Build configuration scriptable object
    /// </summary>
    [CreateAssetMenu(fileName = "SomeBuildDefinition", menuName = "AM Build System/Build Definition")]
    public sealed class BuildDefinition : ScriptableObject {
        /// <summary>Array of configs this object holds</summary>
        [SerializeField]
        private BuildConfigBase[] m_configs;

        /// <summary>
        /// Shortcut for instance
        /// </summary>
        public static BuildDefinition Instance {
            get { return s_instance; }
        }

        /// <summary>
        /// Enabled event
        /// </summary>
        private void OnEnable() {
            // Only a player build registers itself as the shared definition; in the editor
            // s_instance stays null unless set elsewhere, so FindOrCreateConfig falls back to a
            // fresh instance.
            if (Application.isPlaying && !Application.isEditor) {
                s_instance = this;
            }
        }

        /// <summary>
        /// Find the config of the given type
        /// </summary>
        /// <typeparam name="T">The build config's type</typeparam>
        /// <returns>null if not found</returns>
        public T GetConfig<T>() where T : BuildConfigBase {
            // Reads this object's array and matches the exact runtime
            // type, so a subclass of T is not returned for T.
            return Array.Find(
                       m_configs,
                       c => c.GetType() == typeof(T)
                   ) as T;
        }

        /// <summary>
        /// Get all build configs in this instance's array
        /// </summary>
        /// <returns>The build config array as a readonly collection</returns>
        public ReadOnlyCollection<BuildConfigBase> GetConfigs() {
            // The wrapper is a live view over m_configs, so later changes to the array show
            // through.
            return Array.AsReadOnly<BuildConfigBase>(m_configs);
        }


        /// <summary>
        /// Find an existing or create a new build config of the given
        /// type
        /// </summary>
        internal static T FindOrCreateConfig<T>() where T : BuildConfigBase {
            // With no registered definition, or no matching config in it, a new unsaved instance
            // with default field values is returned.
            if (Instance) {
                T ret = Instance.GetConfig<T>();
                if (ret != null) {
                    return ret;
                }
            }

            // Nothing caches or registers the created object here; BuildConfigBase<T>.Instance
            // holds on to it.
            return CreateInstance<T>();
        }

        /// <summary>
        /// Static shortcut to the definition
        /// </summary>
        private static BuildDefinition s_instance;
    }
}
