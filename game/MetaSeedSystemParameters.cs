/*
 * Holds tuning numbers for the seed system as plain public fields, filled from the
 * SeedSystemParameters workbook, with no logic of its own.
 */
using AM.MetaSystem;
using AM.Workbook;

/// <summary>
/// Meta seed system parameters
/// </summary>
[WorkbookLoad("SeedSystemParameters"), WorkbookAssetPath("SeedSystemParameters")]
public class MetaSeedSystemParameters : MetaObject
{
    public bool m_everMonetized;

    public int m_failComboForEasy;
    
    public int m_daysInactiveForEasy;

    public int m_daysInactiveForEasyDuration;

    public int m_monetizationForEasyDuration;

    public int m_winComboForHardSeeds;
}
