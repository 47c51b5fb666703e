/*
 * Field-only attribute that stores one name string, set once through its constructor.
 */
using System;

namespace AM.Workbook
{
    [AttributeUsage(AttributeTargets.Field)]
    public class WorkbookAliasAttribute : Attribute
    {
        public string Name { get; private set; }
        public WorkbookAliasAttribute(string name)
        {
            Name = name;
        }

    }
}
