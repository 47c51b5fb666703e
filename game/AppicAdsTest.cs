/*
 * Connects two UI buttons to a NativeCrossPromo. Awake initialises the native express slot first,
 * then the buttons either show the promo or recycle it.
 */
using UnityEngine;
using UnityEngine.UI;

public class AppicAdsTest : MonoBehaviour {
    [SerializeField]
    private NativeCrossPromo crossPromo;
    [SerializeField]
    private Button buttonShowNative;
    [SerializeField]
    private Button buttonHideNative;

    void Awake()
    {
        // This runs before the listeners are added, so no click can reach the handlers before
        // initialisation.
        NativeCrossPromo.InitNativeExpress("YOUR_NATIVE_EXPRESS_SLOT_ID");
        buttonShowNative.onClick.AddListener(OnButtonShowNativeClick);
        buttonHideNative.onClick.AddListener(OnButtonHideNativeClick);
    }

    void OnButtonShowNativeClick()
    {
        crossPromo.ShowNativeExpress();
    }

    void OnButtonHideNativeClick()
    {
        crossPromo.RecycleNativeExpress();
    }
}
