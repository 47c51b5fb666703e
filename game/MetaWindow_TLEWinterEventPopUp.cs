/*
 * Popup that, when a winter event exists, makes each of its buttons open the winter event window
 * if it isn't already open, and then close itself. The event lookup runs after the base
 * WindowBeforeOpen; with no event, the buttons get no click handlers.
 */
using System.Collections;
using System.Linq;
using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Utils;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/MetaWindow_TLEWinterEventPopUp.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Events/MetaWindow_TLEWinterEventPopUp.unity")]
public class MetaWindow_TLEWinterEventPopUp : LandaBexWindow
{
    [SerializeField] private Button[] m_openWinterEventButtons;
    
    public override IEnumerator WindowBeforeOpen()
    {
        yield return base.WindowBeforeOpen();

        var tle = MetaManager.EarlyInstance.FindObjects<MetaTLEWinterEvent>().FirstOrDefault();
        if (tle == null)
        {
            yield break;
        }
        // AddTo(this) ties each click subscription to this popup's lifetime.
        m_openWinterEventButtons.Apply(btn => btn.OnClickAsObservable().Subscribe(_ => OpenWinterEvent()).AddTo(this));
    }

    private void OpenWinterEvent()
    {
        var winterEvent = WindowManager.EarlyInstance.GetOpenWindow<MetaWindow_TLEWinterEvent>();
        if (winterEvent == null)
        {
            WindowManager.EarlyInstance.OpenWindow<MetaWindow_TLEWinterEvent>(true);
        }

        // The popup closes whether or not a winter event window was already open.
        CloseWindow();
    }
}
