/*
 * At Start, registers this view's decoration object with the first MetaCamera found by the meta
 * manager. The anchor is the DCLStaticNotifyingObject bounds center when that component exists,
 * otherwise the transform position. Registration happens once and is skipped if either object is
 * missing.
 */
using System;
using System.Linq;
using AM.MetaSystem;
using AM;
using MetaModel;
using UnityEngine;

[Obsolete("Temporary solution. Use VIL-2558 instead")]
public class RegisterDecorationView : MetaView<MetaDecorationWithVariants>
{
    private void Start()
    {
        var decorView = GetObject();
        
        if(decorView == null)
        {
            return;
        }
        
        var camera = AM.Singleton<MetaManager>.EarlyInstance.FindObjects<MetaCamera>().FirstOrDefault();

        if (camera == null)
        {
            return;
        }
        
        var dclComponent = GetComponent<DCLStaticNotifyingObject>();

        if (dclComponent != null)
        {
            camera.RegisterDecorationView(decorView, dclComponent.GetBounds().center);
        }
        else
        {
            camera.RegisterDecorationView(decorView, gameObject.transform.position);
        }
    }
}
