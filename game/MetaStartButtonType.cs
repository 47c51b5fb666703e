/*
 * Meta object loaded from the StartButtonTypes workbook sheet, carrying one localized string read
 * from its Type column.
 */
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.Workbook;


[WorkbookLoad("StartButtonTypes")]
[WorkbookAssetPath("StartButtonTypes")]
public class MetaStartButtonType : MetaObject
{
    /// <summary>
    /// Type
    /// </summary>
    [WorkbookAlias("Type")] public LocaleString 
        m_type;
}
