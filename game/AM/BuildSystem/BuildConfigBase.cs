using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace AM.BuildSystem {
    /// <summary>
    /// Shared base class for build configuration scriptable objects
    /// </summary>
    /// <typeparam name="T">Type of the class</typeparam>
    public abstract class BuildConfigBase<T> :
        BuildConfigBase where T : BuildConfigBase {
        /// <summary>
        /// Instance of the configuration
        /// </summary>
        /// <remarks>We cannot load by name, because the developer may
        /// rename the instance, and that is not reactive</remarks>
        public static T Instance {
            get {
                // Unity's overloaded null check also treats a destroyed object as null, so a
                // destroyed cached config is looked up or created again.
                if (s_instance == null) {
                    // Each closed generic type has its own s_instance, so every config type caches
                    // separately.
                    s_instance = BuildDefinition.FindOrCreateConfig<T>();
                }

                return s_instance;
            }
        }

        /// <summary>
        /// Static instance of the object
        /// </summary>
        private static T s_instance;
    }

    /// <summary>
    /// Shared base class for most build configs
    /// </summary>
    /// <remarks>Allows us to index the existing configs in a list in the
    ///build definition</remarks>
    public abstract class BuildConfigBase : ScriptableObject {
        /// <summary>
        /// Dump build info to the json folder
        /// </summary>
        public void DumpBuildInfo(string dumpDir) {
            // Serializes the public properties, so while playing the editor overrides appear in
            // the dump.
            var txt = JsonConvert.SerializeObject(this);
            // dumpDir must already exist; the file name is BuildInfo_ plus the runtime type name,
            // and an existing file is overwritten.
            File.WriteAllText(
                dumpDir + "/BuildInfo_" +
                GetType().Name + ".txt",
                txt
            );
        }
    }
}
