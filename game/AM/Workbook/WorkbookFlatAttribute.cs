/*
 * Field-only attribute carrying optional Prefix and Postfix strings, null unless set.
 */
using System;

namespace AM.Workbook
{
    [AttributeUsage(AttributeTargets.Field)]
    public class WorkbookFlatAttribute : Attribute
    {
        public string Prefix;
        public string Postfix;
    }
}
