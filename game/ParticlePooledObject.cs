/*
 * Makes a particle system return itself to the pool when it stops playing or is disabled.
 */
using UnityEngine;
using AM;
using UniRx;

[RequireComponent(typeof(ParticleSystem))]
[DisallowMultipleComponent]
public class ParticlePooledObject : MonoBehaviour
{
    public ParticleSystem PS { get; private set; }
    
    private void Awake()
    {
        PS = GetComponent<ParticleSystem>();
        // main is a view onto the live system, so assignments through it change the component. The
        // stop action is forced to Callback so that OnParticleSystemStopped gets called, and
        // looping is switched off so the system does stop.
        var main = PS.main;
        
        if (main.stopAction != ParticleSystemStopAction.Callback)
            Debug.LogWarning("Incorrect pooled particle system stop action.");
        
main.stopAction = ParticleSystemStopAction.Callback;

        if (main.loop)
            Debug.LogWarning("Pooled particle system can not looping.");
        
        main.loop = false;
    }

    public void OnParticleSystemStopped()
    {
        ReturnToPool();
    }

    private void OnDisable()
    {
        ReturnToPool();
    }

    private void ReturnToPool()
    {
        // Defers the return to the next frame instead of doing it inside the stop or disable
        // callback.
        Observable.NextFrame().Subscribe(_ =>
        {
            if (this.transform != null)
                Pool.Return(this);
        });
    }
}
