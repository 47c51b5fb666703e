/*
 * Asset, created from the editor menu, that holds the app info string and the ad slot ids.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AppicConfig", menuName = "Appic Config")]
public class AppicConfig : ScriptableObject {
    public string appInfo;

    [Header("Advertisement Info")]
    public string splashId;
    public string[] interstitialIds;
    public string bannerId;
    public string nativeExpressId;
}
