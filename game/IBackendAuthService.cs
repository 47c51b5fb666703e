/*
 * Backend login service contract. It is initialized with the backend manager, then authenticates
 * or unlinks per provider and reports success as a bool.
 */
using UnityEngine;
using UniRx.Async;

public interface IBackendAuthService
{
    UniTask<bool> Initialize(Backend manager);
    UniTask<bool> Authenticate(BackendAuthenticationProviders provider);
    bool IsAuthenticated();
    bool IsInitialized();
    bool IsAuthenticating();
    UniTask<bool> UnlinkAccount(BackendAuthenticationProviders provider);

    void PrintDebugInfo();
}
