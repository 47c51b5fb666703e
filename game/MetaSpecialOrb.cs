/*
 * A meta object loaded from workbook data that holds a special orb's type and its gold power.
 */
using AM.Workbook;
using AM.MetaSystem;
using UnityEngine;

[WorkbookAssetPath("SO")]
[WorkbookLoad("SpecialOrbs")]
public class MetaSpecialOrb : MetaObject
{
    [SerializeField] private M3_SpecialOrbType m_type;
    public M3_SpecialOrbType Type => m_type;

    [SerializeField] private int m_powerGold;
    public int PowerGold => m_powerGold;
}
