/*
 * Turns PlayFab client user-data calls, which answer through callbacks, into reusable request
 * objects whose state a caller can poll. A caller passes the request's nested Input to Run, which
 * clears the previous outcome and starts the subclass's Execute. Execute validates the input,
 * issues one PlayFabClientAPI call and then awaits until a callback has stored either Result or
 * Error. IsCompleted, the WaitUntilCompleted coroutine and those awaits all read that same pair of
 * properties. Failures inside Execute are stored in Error rather than thrown, and PlayFab failures
 * are wrapped in BackendRequestException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using UniRx.Async;

/// <summary>
/// Carries the PlayFab error of a failed call; the requests create it with a null message for
/// PlayFab failures and with a null error when a result fails a check.
/// </summary>
public class BackendRequestException : Exception
{
    public PlayFabError _error;

    public PlayFabError Error => _error;

    public BackendRequestException(string message, PlayFabError error) : base(message)
    {
        _error = error;
    }
}
public abstract class BackendRequest<T> where T : class
{
    /// <summary>
    /// Null until the first Run, and afterwards it holds the last started task; Run reads it only
    /// to tell whether a run was ever started.
    /// </summary>
    private UniTask? m_task;

    protected abstract UniTask Execute(object input);

    public T Result { get; protected set; }

    public Exception Error { get; protected set; }

    public bool IsCompleted => !(Error is null) || !(Result is null);

    public void Run(object input)
    {
        // A first Run always proceeds; a later one is refused while the previous run has stored
        // neither Result nor Error.
        if (m_task.HasValue && !IsCompleted)
            throw new InvalidOperationException("Can't start again this request while it is working!'");
        // Clearing both outcomes first makes IsCompleted false again, so the await in Execute
        // waits for the new callback instead of returning at once on the old outcome.
        Error = null;
        Result = null;
        // Execute runs synchronously up to its first await, so an input that fails validation
        // already has its exception in Error when Run returns.
        m_task = Execute(input);
    }

    /// <summary>
    /// Unity coroutine form of the wait: yields one frame at a time until IsCompleted.
    /// </summary>
    public IEnumerator WaitUntilCompleted()
    {
        while (!IsCompleted) yield return null;
    }
}
public class GetPlayerDataRequest : BackendRequest<IDictionary<string, string>>
{
    protected override async UniTask Execute(object input)
    {
        try
        {
            if (input is null) throw new ArgumentNullException(nameof(input));
            if (!(input is Input requestInput))
                throw new ArgumentException($"Invalid input in request of type {nameof(GetPlayerDataRequest)} - " +
                                            $"expected input of type {typeof(Input).FullName}");
            if (requestInput.Keys is null || requestInput.Keys.Count == 0)
                throw new ArgumentException($"Invalid input data in request of type {nameof(GetPlayerDataRequest)} - " +
                                            $"expected non-zero length object of type {typeof(System.Collections.Generic.List<string>).Name}");
            PlayFabClientAPI.GetUserData(new GetUserDataRequest
            {
                Keys = requestInput.Keys
            }, result =>
            {
                // With Optional false every requested key must come back; for example Keys
                // ["a","b"] answered with only "a" stores an error reading Expected: 2, Received:
                // 1 and leaves Result null. Because Data is a dictionary, a Keys list with a
                // repeated key can never match this count.
                if (!requestInput.Optional)
                {
                    var inputKeysCount = requestInput.Keys.Count;
                    var resultDataCount = result.Data.Count;
                    if (resultDataCount != inputKeysCount)
                    {
                        // Stored rather than thrown: the callback runs outside the try below.
                        Error = new BackendRequestException($"Invalid result data count. " +
                                                      $"Expected: {inputKeysCount}, Received: {resultDataCount}", null);
                        return;
                    }
                }
                // Flattens each returned record to its string value; with Optional true an empty
                // answer still yields an empty, non-null dictionary, which counts as completion.
                Result = result.Data.ToDictionary(k => k.Key, k => k.Value.Value);
            }, error => Error = new BackendRequestException(null, error));
            // Polls every frame until a callback assigns Result or Error.
            await UniTask.WaitUntil(() => IsCompleted);
        }
        catch (Exception e)
        {
            // Validation exceptions, and anything thrown while issuing the call, end up here
            // instead of reaching Run's caller.
            Error = e;
        }
    }

    public class Input
    {
        public System.Collections.Generic.List<string> Keys;
        public bool Optional = false;
    }
}
public class UpdatePlayerDataRequest : BackendRequest<UpdateUserDataResult>
{
    protected override async UniTask Execute(object input)
    {
        try
        {
            if (input is null) throw new ArgumentNullException(nameof(input));
            if (!(input is Input requestInput))
                throw new ArgumentException($"Invalid input in request of type {nameof(UpdatePlayerDataRequest)} - " +
                                            $"expected input of type {typeof(Input).FullName}");
            if (requestInput.Data is null || requestInput.Data.Count == 0)
                throw new ArgumentException($"Invalid input data in request of type {nameof(UpdatePlayerDataRequest)} - " +
                                            $"expected non-zero length object of type {typeof(System.Collections.Generic.Dictionary<string, string>).Name}");
            PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest
            {
                Data = requestInput.Data
            }, result =>
            {
                Result = result;
            }, error => Error = new BackendRequestException(null, error));
            // Polls every frame until a callback assigns Result or Error.
            await UniTask.WaitUntil(() => IsCompleted);
        }
        catch (Exception e)
        {
            Error = e;
        }
    }

    public class Input
    {
        public System.Collections.Generic.Dictionary<string, string> Data;
    }
}
public class ClearPlayerDataRequest : BackendRequest<UpdateUserDataResult>
{
    protected override async UniTask Execute(object input)
    {
        try
        {
            if (input is null) throw new ArgumentNullException(nameof(input));
            if (!(input is Input requestInput))
                throw new ArgumentException($"Invalid input in request of type {nameof(ClearPlayerDataRequest)} - " +
                                            $"expected input of type {typeof(Input).FullName}");
            if (requestInput.Keys is null || requestInput.Keys.Count == 0)
                throw new ArgumentException($"Invalid input data in request of type {nameof(ClearPlayerDataRequest)} - " +
                                            $"expected non-zero length object of type {typeof(System.Collections.Generic.List<string>).Name}");
            // Sends every key paired with a null value in a single UpdateUserData call; a repeated
            // key makes ToDictionary throw, and the catch below stores that exception in Error.
            PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest
            {
                Data = requestInput.Keys.ToDictionary(k => k, k => null as string)
            }, result =>
            {
                Result = result;
            }, error => Error = new BackendRequestException(null, error));
            // Polls every frame until a callback assigns Result or Error.
            await UniTask.WaitUntil(() => IsCompleted);
        }
        catch (Exception e)
        {
            Error = e;
        }
    }

    public class Input
    {
        public System.Collections.Generic.List<string> Keys;
    }
}
