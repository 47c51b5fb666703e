/*
 * A MonoBehaviour whose Init takes a MetaTLE and does nothing with it.
 */
using AM.Extensions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MetaTLEInstanceMapController : MonoBehaviour
{
    public void Init(MetaTLE mTle)
    {
        
    }
}
