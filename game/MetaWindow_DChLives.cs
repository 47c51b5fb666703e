/*
 * Shows as many balloon sprites as the lives count from m_balloonsResourceView plus an optional
 * integer passed as the window context, clamped to the number of sprites.
 */
using AM.WindowSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

using AM;
using AM.LazySystem;
using AM.MetaSystem;
using UniRx;
using MetaModel;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/MetaWindow_DChLives.prefab"), StaticPrefabScene("Assets/_Scenes/MetaWindows/Events/MetaWindow_DChLives.unity")]
public class MetaWindow_DChLives : LandaBexWindow
{
    [SerializeField] private MetaResourceFakeView m_balloonsResourceView = null;
    [SerializeField] private GameObject[] m_balloonsSprites = null;

    public override void OnWindowOpening()
    {
        base.OnWindowOpening();

        if (m_balloonsResourceView == null || m_balloonsSprites == null)
        {
            return;
        }

        Helpers.SetActive(m_balloonsSprites, false);

        int hearts = m_balloonsResourceView.GetObject().Count;

        // A null context counts as zero. For example, 3 hearts with a context of 1 and 5 sprites
        // shows the first 4; a negative sum shows none.
        int count = Mathf.Clamp(hearts + ((int?)context ?? 0), 0, m_balloonsSprites.Length);

        for (int i = 0; i < count; i++)
        {
            Helpers.SetActive(m_balloonsSprites[i], true);
        }
    }
}
