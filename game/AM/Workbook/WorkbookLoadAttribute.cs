/*
 * Attribute allowed on classes or fields that records one sheet name, set only by its constructor.
 */
using System;

namespace AM.Workbook
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
    public class WorkbookLoadAttribute : Attribute
    {
        public string Sheet { get; private set; }
        public WorkbookLoadAttribute(string sheet)
        {
            Sheet = sheet;
        }
    }
}
