/*
 * Shows information about a random-content chest taken from the window context. WindowBeforeOpen
 * waits for the base steps and for the meta manager and products controller to initialise, then
 * binds the chest to the view. OnWindowOpened then starts the view's idle animation.
 */
using System.Collections;
using AM;
using UnityEngine;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Story/MetaWindow_RandomContentChestInfo.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Story/MetaWindow_RandomContentChestInfo.unity")]
public class MetaWindow_RandomContentChestInfo : LandaBexWindow
{
    [SerializeField] private MetaRandomContentChestInfoView m_view;

    private MetaModel.MetaRandomContentChest GetChest()
    {
        return (MetaModel.MetaRandomContentChest) context;
    }

    public override IEnumerator WindowBeforeOpen()
    {
        yield return base.WindowBeforeOpen();
        yield return Singleton<AM.MetaSystem.MetaManager>.WaitUntilInitialized();
        yield return Singleton<ProductsController>.WaitUntilInitialized();

        var chest = GetChest();
        if (chest && m_view)
            m_view.SetObject(chest);
    }

    public override void OnWindowOpened()
    {
        base.OnWindowOpened();
        m_view?.PlayAnimation(m_view?.IdleAnimation, true);
    }
}
