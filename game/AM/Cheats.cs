using System;
using System.Collections.Generic;
using System.Reflection;

namespace AM
{
    /// <summary>
    /// Registry of development commands and read-only info values for cheat screens to list.
    /// Commands are the [Cheat] methods and properties of registered objects. CheatAttribute is
    /// conditional on DEVELOPMENT, so [Cheat] in a file compiled without it is dropped and its
    /// members are not found.
    /// </summary>
    public static class Cheats
    {
        /// <summary>
        /// One [Cheat] member of a registered object. Member is a MethodInfo or a PropertyInfo;
        /// Target is the object it belongs to.
        /// </summary>
        public sealed class Command
        {
            public string Name { get; }
            public string Category { get; }
            public int Order { get; }
            public bool Visible { get; }
            public object Target { get; }
            public MemberInfo Member { get; }

            internal Command(CheatAttribute attribute, object target, MemberInfo member)
            {
                // Without a Name or Category the member name and the target's type name are used.
                Name = string.IsNullOrEmpty(attribute.Name) ? member.Name : attribute.Name;
                Category = string.IsNullOrEmpty(attribute.Category) ? target.GetType().Name : attribute.Category;
                Order = attribute.Order;
                Visible = attribute.Visible;
                Target = target;
                Member = member;
            }
        }

        /// <summary>
        /// A named value, read through Getter each time it is shown.
        /// </summary>
        public sealed class Info
        {
            public string Name { get; }
            public string Category { get; }
            public Func<object> Getter { get; }

            internal Info(string name, Func<object> getter, string category)
            {
                Name = name;
                Getter = getter;
                Category = category;
            }
        }

        private const BindingFlags MemberFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly List<Command> s_commands = new List<Command>();
        private static readonly List<Info> s_infos = new List<Info>();

        public static IReadOnlyList<Command> Commands
        {
            get { return s_commands; }
        }

        public static IReadOnlyList<Info> Infos
        {
            get { return s_infos; }
        }

        /// <summary>
        /// Registers every [Cheat] method and property of the target's type and its base types. A
        /// target that is already registered is skipped, so repeated calls add nothing.
        /// </summary>
        public static void AddCheats(object target)
        {
            if (s_commands.Exists(command => ReferenceEquals(command.Target, target)))
            {
                return;
            }

            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                foreach (var member in type.GetMembers(MemberFlags))
                {
                    if (!(member is MethodInfo) && !(member is PropertyInfo))
                    {
                        continue;
                    }

                    var attribute = member.GetCustomAttribute<CheatAttribute>();
                    if (attribute != null)
                    {
                        s_commands.Add(new Command(attribute, target, member));
                    }
                }
            }
        }

        public static void RemCheats(object target)
        {
            s_commands.RemoveAll(command => ReferenceEquals(command.Target, target));
        }

        public static void AddInfo(string name, Func<object> getter, string category)
        {
            s_infos.Add(new Info(name, getter, category));
        }
    }
}
