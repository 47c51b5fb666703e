/*
 * Holds balance settings: stat name constants, a few general integer limits, and raw
 * parameter/value string rows loaded from the workbook's General sheet.
 */
using AM.MetaSystem;
using AM.Workbook;
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;


public class MetaBalance : MetaComponent<MetaBalance>
{
    #region declare
    public const string physDmgStat = "PhysDmg";
    public const string specDmgStat = "SpecDmg";

    public const string healthStat = "Health";
    public const string armorStat = "Armor";
    public const string resistanceStat = "Resistance";

    #endregion declare

    #region General settings
    [Header("General settings")]
    public int playerLvlCap;
    public int keyGenerationTime;
    public int featureUnlockLvl;
    public int keyGemsCost;

    /// <summary>
    /// Rows stay as strings; nothing here converts them into the integer fields above.
    /// </summary>
    [HideInInspector]
    [WorkbookLoad("General")]
    public List<GeneralSettingsData> generalSettingsData;

    [Serializable]
    public class GeneralSettingsData
    {
        public string param;
        public string value;
    }

    #endregion
}
