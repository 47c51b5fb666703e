/*
 * Holds shared UI constants such as icons, colors, button sprites and rarity names, plus a lookup
 * from stat names to display strings. The lookup is built from the serialized list when the
 * component initializes. GetStatDisplayString normalizes its argument the same way before looking
 * it up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AM.MetaSystem;
using UnityEngine;
using Utils;

[Serializable]
public class RarityColorAndName
{
    public string displayName;    
    public Color color;
}

[Serializable]
public class StatDisplayString
{
    public string stat;
    public string display;    
}

public class MetaConsts : MetaComponent<MetaConsts>
{
    [Header("Icons")]
    public Sprite m_starIcon;
    public Color m_starIconEmptyColor = Color.white;
    public Color m_starIconFullColor = Color.yellow;

    [Space(10)]
    public Sprite m_carPortraitEmpty;
    public Sprite m_carPortraitLockedBackground;

    [Space(10)]
    public Sprite m_itemEmptyIcon;
    public Color m_itemNeedLevelColor = Color.yellow;
    public Color m_itemCanInstallColor = Color.green;
    public Color m_itemGrayOutColor = new Color(0.18359375f, 0.18359375f, 0.18359375f); //47/256f

    [Space(10)]
    public Color[] m_tierColors = new Color[6];
	
    public RarityColorAndName[] m_rarityColorsAndNames = new RarityColorAndName[5];

    [Space(10)]
    [SerializeField]
    private List<StatDisplayString> m_statDisplayStrings;
    private readonly Dictionary<string, string> statDisplayStringsDic = new Dictionary<string, string>();

    [Space(10)]
    public Sprite m_chestOpenIcon;
    public Sprite m_chestClosedIcon;
    
    [Header("Text Colors")]
    public Color m_TextIncreaseColor = Color.green;
    /// <summary>
    /// The tag is recomputed from the current color on each read.
    /// </summary>
    public string TextIncreaseColorTag => m_TextIncreaseColor.ColorTag();
    public Color m_TextRequiredColor = Color.red;
    public string TextRequiredColorTag => m_TextRequiredColor.ColorTag();
	
    [Space(10)]
    [Header("Button sprites")]
    public Sprite m_buttRedSprite;
    public Sprite m_buttGreenSprite;
    public Sprite m_buttBlueSprite;
    public Sprite m_buttOrangeSprite;
    public Sprite m_buttGraySprite;
	

    protected override IEnumerator OnInitialize()
    {
        BuildDictionaries();
        // The dictionary is complete before this returns; no enumerator is handed back.
        return null;
    }

    private void BuildDictionaries()
    {
        // Clearing first lets a repeated initialization rebuild without duplicate-key errors.
        statDisplayStringsDic.Clear();
        if (null == m_statDisplayStrings)
        {
            return;
        }
        foreach (var sds in m_statDisplayStrings)
        {
            if (sds.stat != null && !sds.stat.IsEmptyOrWhitespace())
            {
                // Keys are lower-cased and trimmed, so " PhysDmg " and "physdmg" share one entry;
                // for duplicates, the first row wins.
                string key = sds.stat.ToLower().Trim();
                if (!statDisplayStringsDic.ContainsKey(key))
                {
                    // The display text is trimmed but keeps its case.
                    string value = sds.display.Trim();
                    statDisplayStringsDic.Add(key, value);
                }                
            }            
        }
    }

    public string GetStatDisplayString(string stat)
    {
        // Null, empty or whitespace names return null, as do names with no entry.
        if (stat == null || stat.IsEmptyOrWhitespace())
        {
            return null;
        }

        string result = null;
        
        if (statDisplayStringsDic.TryGetValue(stat.ToLower().Trim(), out result))
        {
            return result;
        }

        return null;
    }
}
