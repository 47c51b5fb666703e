using System;

namespace AM
{
    /// <summary>
    /// Use on a property or method to mark it as a development console command
    /// </summary>
    [System.Diagnostics.Conditional("DEVELOPMENT")]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public class CheatAttribute : Attribute
    {
        /// <summary>
        /// Conditional("DEVELOPMENT") removes every use of this attribute when that symbol is
        /// undefined, so reflection finds no cheats in such builds.
        /// </summary>
        public string Name { get; set; }
        public string Category { get; set; }
        public int Order { get; set; }
        public bool Visible { get; set; }
    }
}
