/*
 * Read-only window context data carrying a lootbox chest and the RectTransform given as its start
 * position.
 */
using AM.MetaSystem;
using LINQtoGameObject;
using MetaModel;
using TMPro;
using UnityEngine;

public class RandomContentChestPrizeWindowContext
{
    public readonly MetaRandomContentChest Lootbox;
    public readonly RectTransform StartPos;

    public RandomContentChestPrizeWindowContext(MetaRandomContentChest lootbox, RectTransform startPos)
    {
        Lootbox = lootbox;
        StartPos = startPos;
    }
}
