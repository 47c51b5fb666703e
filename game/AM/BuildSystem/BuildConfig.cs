using System;
using Newtonsoft.Json;
using UnityEngine;

namespace AM.BuildSystem
{
    /// <summary>
    /// A standard build config.
    /// </summary>
    public class BuildConfig : BuildConfigBase<BuildConfig>
    {
        /// <summary>
        /// Version, e.g. 0.1.12_0
        /// </summary>
        [SerializeField]
        private string m_version;

        /// <summary>
        /// Version, e.g. 0.1.12_0
        /// </summary>
        public string Version
        {
            // While playing, a non-null EditorVersion wins over the serialized value; set it to
            // null to fall back. Outside play mode only the serialized field is used.
            get { return Application.isPlaying ? EditorVersion ?? m_version : m_version; }
            set { m_version = value; }
        }

        /// <summary>
        /// Full version, including revision id if available
        /// version(branch#revid_buildid)
        /// e.g. 0.1.12_0(myBranch#86bb1348730a_13)
        /// </summary>
        [SerializeField]
        private string m_fullVersion;

        /// <summary>
        /// Full Version, including revision id if available
        /// version(branch#revid_buildid)
        /// e.g. 0.1.12_0(myBranch#86bb1348730a_13)
        /// </summary>
        public string FullVersion
        {
            get
            {
                // Same precedence as Version: EditorFullVersion overrides m_fullVersion only while
                // playing and only when non-null.
                return Application.isPlaying
                           ? EditorFullVersion ?? m_fullVersion
                           : m_fullVersion;
            }
            // The setter always writes the serialized field, so the getter can still return the
            // editor override while playing.
            set { m_fullVersion = value; }
        }

        /// <summary>
        /// Branch the build is on
        /// </summary>
        [SerializeField]
        private string m_branch;

        /// <summary>
        /// Branch the build is on
        /// </summary>
        public string Branch
        {
            // EditorBranch overrides m_branch only while playing and when non-null.
            get { return Application.isPlaying ? EditorBranch ?? m_branch : m_branch; }
            set { m_branch = value; }
        }

        /// <summary>
        /// Editor branch
        /// </summary>
        public static string EditorBranch { get; set; }

        /// <summary>
        /// Editor only version 
        /// </summary>
        public static string EditorVersion { get; set; }

        /// <summary>
        /// Editor only full version 
        /// </summary>
        public static string EditorFullVersion { get; set; }
    }
}
