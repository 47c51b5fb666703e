/*
 * Cloud save service, set up with the backend manager, that syncs on request.
 */
using UnityEngine;
using UniRx.Async;

public interface IBackendCloudSaveService
{
    UniTask<bool> Initialize(Backend manager);
    bool TryToSync(string reason);
    void ClearOnlineSave();
    bool IsSyncing();

    void PrintDebugInfo();
}
