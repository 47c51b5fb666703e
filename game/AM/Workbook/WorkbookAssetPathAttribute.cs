/*
 * Class-only attribute holding one path string, fixed at construction because its setter is
 * private.
 */
using System;

namespace AM.Workbook
{
    [AttributeUsage(AttributeTargets.Class)]
    public class WorkbookAssetPathAttribute : Attribute
    {
        public string Path { get; private set; }
        public WorkbookAssetPathAttribute(string path)
        {
            Path = path;
        }
    }
}
