/*
 * Wraps Unity resource loading, object instantiation and destruction, and Animator parameter
 * setters, and most of these write a line to a development channel before calling through to the
 * Unity API. The Resources, Object and Animator regions each declare a nested channel type that
 * derives from DevelopmentBase and carries a DevelopmentChannel attribute with a name and a color.
 * The wrappers in each region log through that type. All destroy helpers end in DestroyObject or
 * DestroyObjectImmediate, so the null check and the log line live in one place. The component and
 * lookup helpers turn a missing result into an ApplicationException or a false return instead of a
 * silent null.
 */
using System;
using UnityEngine;

// usage:
// DevelopmentExtensions.LoadResource()
// DevelopmentExtensions.SetActiveTraced()

public static class DevelopmentExtensions
{
    #region Resources

    /// <summary>
    /// Private channel type that the resource loaders below use to log the requested path before
    /// loading.
    /// </summary>
    [DevelopmentChannel("RESOURCES", Color = "red")]
    private class ResourcesLog : DevelopmentBase<ResourcesLog> { }

    // with logging
    public static UnityEngine.Object LoadResource(string path)
    {
        ResourcesLog.Log(path);
        return Resources.Load(path);
    }
    // with logging
    public static T LoadResource<T>(string path) where T : UnityEngine.Object
    {
        ResourcesLog.Log(path);
        return Resources.Load<T>(path);
    }
    // with logging
    public static T LoadResourceOrThrow<T>(string path) where T : UnityEngine.Object
    {
        // Goes through the logging generic loader, so the path is logged once. Resources.Load
        // returns null for a missing asset or a wrong type, and that null is turned into an
        // exception that carries the path.
        T t = LoadResource<T>(path);
        if (t == null)
        {
            throw new ArgumentOutOfRangeException("path", path);
        }
        return t;
    }
    // with logging
    public static UnityEngine.Object LoadResource(string path, Type systemTypeInstance)
    {
        ResourcesLog.Log(path);
        return Resources.Load(path, systemTypeInstance);
    }
    // with logging
    public static UnityEngine.Object[] LoadAllResources(string path)
    {
        ResourcesLog.Log(path);
        return Resources.LoadAll(path);
    }
    // with logging
    public static T[] LoadAllResources<T>(string path) where T : UnityEngine.Object
    {
        ResourcesLog.Log(path);
        return Resources.LoadAll<T>(path);
    }
    // with logging
    public static UnityEngine.Object[] LoadAllResources(string path, Type systemTypeInstance)
    {
        Development.Log(path);
        return Resources.LoadAll(path, systemTypeInstance);
    }

    #endregion

    #region Object Lifetime Methods

    [DevelopmentChannel("OBJECT", Color = "green")]
    private class ObjectLog : DevelopmentBase<ObjectLog> { }

    // with logging
    public static T InstantiateObject<T>(this T original) where T : UnityEngine.Object
    {
        // The original is passed to the log call along with its name, and then it is cloned.
        ObjectLog.LogFormat(original, "Instantiate: {0}", original.name);
        return UnityEngine.Object.Instantiate(original);
    }
    // with logging
    public static T InstantiateObject<T>(this T original, Vector3 position, Quaternion rotation) where T : UnityEngine.Object
    {
        // Only this overload also logs the position and rotation; the other overloads log just the
        // name.
        ObjectLog.LogFormat(original, "Instantiate: {0} {1} {2}", original.name, position, rotation);
        return UnityEngine.Object.Instantiate(original, position, rotation);
    }
    // with logging
    public static UnityEngine.Object InstantiateObject(this UnityEngine.Object original)
    {
        ObjectLog.LogFormat(original, "Instantiate: {0}", original.name);
        return UnityEngine.Object.Instantiate(original);
    }
    // with logging
    public static T InstantiateObject<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : UnityEngine.Object
    {
        // This method and the next two are plain static methods rather than extension methods, so
        // they are called as DevelopmentExtensions.InstantiateObject(x, ...).
        ObjectLog.LogFormat(original, "Instantiate: {0}", original.name);
        return UnityEngine.Object.Instantiate(original, position, rotation, parent);
    }
    // with logging
    public static UnityEngine.Object InstantiateObject(UnityEngine.Object original, Vector3 position, Quaternion rotation)
    {
        ObjectLog.LogFormat(original, "Instantiate: {0}", original.name);
        return UnityEngine.Object.Instantiate(original, position, rotation);
    }
    // with logging
    public static T InstantiateObject<T>(T original, Transform parent) where T : UnityEngine.Object
    {
        ObjectLog.LogFormat(original, "Instantiate: {0}", original.name);
        return UnityEngine.Object.Instantiate<T>(original, parent);
    }
    public static void SetActiveTraced(this GameObject gameObject, bool active)
    {
        gameObject.SetActive(active);
    }
    public static void SetEnabledTraced(this Behaviour behaviour, bool enabled)
    {
        behaviour.enabled = enabled;
    }
    public static void SetEnabledTraced(this Renderer renderer, bool enabled)
    {
        renderer.enabled = enabled;
    }
    public static void SetEnabledTraced(this Collider collider, bool enabled)
    {
        collider.enabled = enabled;
    }
    // with logging
    public static void DestroyEditorAware(UnityEngine.Object obj)
    {
        DestroyObject(obj);
    }
    // with logging
    public static void DestroySelf(this UnityEngine.Object obj)
    {
        DestroyObject(obj);
    }
    // with logging
    public static void DestroySelf(this UnityEngine.Object obj, float delay)
    {
        // The delay goes straight to Unity's Destroy and is in seconds. The log line is written
        // now, not when the object is actually removed.
        DestroyObject(obj, delay);
    }
    // with logging
    public static void DestroySelfImmediate(this UnityEngine.Object obj)
    {
        DestroyObjectImmediate(obj);
    }
    // with logging
    public static void DestroyAndNullify<T>(this UnityEngine.Object obj, ref T other) where T : UnityEngine.Object
    {
        // Unity's Destroy is deferred until the end of the frame, so the caller's reference is
        // cleared here to make later null checks fail at once instead of seeing the still-alive
        // object. The receiver obj is not used.
        DestroyObject(other);
        other = null;
    }
    public static void StopCoroutine(this MonoBehaviour obj, ref Coroutine coro)
    {
        // The null check means StopCoroutine is never called with null. Clearing the ref makes
        // repeated calls no-ops and lets callers test the field to see whether a coroutine is
        // running.
        if (coro != null)
        {
            obj.StopCoroutine(coro);
            coro = null;
        }
    }
    // with logging
    public static void DestroyGameObject<T>(this UnityEngine.Object obj, T other) where T : Component
    {
        // The cast makes the check use Unity's object truthiness, which is false for null and for
        // destroyed components, so .gameObject is read only on a live component.
        if ((UnityEngine.Object)other)
        {
            // Removes the whole GameObject that holds the component, not just the component.
            DestroyObject(other.gameObject);
        }
    }
    // with logging
    public static void DestroyGameObject<T>(this UnityEngine.Object obj, ref T other) where T : Component
    {
        // The ref is cleared only when the component was alive; a ref that already holds a
        // destroyed component is left as it is.
        if ((UnityEngine.Object)other)
        {
            DestroyObject(other.gameObject);
            other = null;
        }
    }
    // with logging
    public static void DestroyObject(UnityEngine.Object obj)
    {
        // The name is read only for a live object, because a null reference would throw there.
        // Destroy is still called in both cases.
        if (obj)
        {
            ObjectLog.LogFormat("Destroy: {0}", obj.name);
        }
        UnityEngine.Object.Destroy(obj);
    }
    // with logging
    public static void DestroyObject(UnityEngine.Object obj, float delay)
    {
        if (obj)
        {
            ObjectLog.LogFormat("Destroy: {0}", obj.name);
        }
        UnityEngine.Object.Destroy(obj, delay);
    }
    // with logging
    public static void DestroyObjectImmediate(UnityEngine.Object obj)
    {
        if (obj)
        {
            ObjectLog.LogFormat("Destroy: {0}", obj.name);
        }
        // Unlike Destroy, which defers removal to the end of the frame, the object is gone when
        // this call returns.
        UnityEngine.Object.DestroyImmediate(obj);
    }

    #endregion

    #region Components

    public static void GetComponentOrThrow<T>(this Component component, out T result)
        where T : Component
    {
        // The out parameter lets T be inferred from the caller's variable, for example
        // GetComponentOrThrow(out m_body).
        result = component.GetComponent<T>();
        if (result == null)
        {
            throw new ApplicationException(string.Format("Component {0} not found in {1}", typeof(T), component.name));
        }
    }

    /// <summary>
    /// The call inside binds to Unity's instance GetComponent&lt;T&gt;() rather than to this
    /// extension, because C# prefers applicable instance methods. Returns true only when a
    /// component was found.
    /// </summary>
    public static bool GetComponent<T>(this Component component, out T result)
        where T : Component
    {
        result = component.GetComponent<T>();
        if (result == null)
        {
            return false;
        }
        return true;
    }

    public static T GetComponentOrThrow<T>(this GameObject gameObject) where T : Component
    {
        T component = gameObject.GetComponent<T>();
        if (component == null)
        {
            throw new ApplicationException(string.Format("Component {0} not found in {1}", typeof(T), gameObject.name));
        }
        return component;
    }

    public static T GetComponentOrThrow<T>(this Component component) where T : Component
    {
        T t = component.GetComponent<T>();
        if (t == null)
        {
            throw new ApplicationException(string.Format("Component {0} not found in {1}", typeof(T), component.name));
        }
        return t;
    }

    /// <summary>
    /// Transform.Find searches only below this transform, and childName may be a slash-separated
    /// path such as "Arm/Hand".
    /// </summary>
    public static Transform FindOrThrow(this Transform transform, string childName)
    {
        Transform t = transform.Find(childName);
        if (t == null)
        {
            throw new ApplicationException(string.Format("Child {0} not found in {1}", childName, transform));
        }
        return t;
    }

    public static T FindObjectOfTypeOrThrow<T>(this Component component) where T : UnityEngine.Object
    {
        // The receiver is not used. FindObjectOfType searches the whole scene and skips inactive
        // objects, so an existing but inactive T still throws.
        T t = UnityEngine.Object.FindObjectOfType<T>();
        if (t == null)
        {
            throw new ApplicationException(string.Format("Object of type {0} not found", typeof(T)));
        }
        return t;
    }

    #endregion

    #region Animator

    /// <summary>
    /// Public, unlike the other channels, so code outside this class can reach it.
    /// </summary>
    [DevelopmentChannel("ANIMATOR", Color = "#175995")]
    public class AnimatorLog : DevelopmentBase<AnimatorLog> { }

    public static void SetBoolTraced(this Animator animator, string name, bool value)
    {
        // The IsLogEnabled guard skips the GetBool read and the boxing of the format arguments
        // when the channel is off. When it is on, a line is written only if the value changes:
        // setting a bool that is already true to true logs nothing.
        if (AnimatorLog.IsLogEnabled)
            AnimatorLog.LogFormatIf(
                animator.GetBool(name) != value, animator,
                "SetBool({0}, {1}) ({2})",
                name, value, animator.name);
        // The parameter is set whether or not anything was logged.
        animator.SetBool(name, value);
    }
    public static void SetIntegerTraced(this Animator animator, string name, int value)
    {
        if (AnimatorLog.IsLogEnabled)
            AnimatorLog.LogFormatIf(
                animator.GetInteger(name) != value, animator,
                "SetIntegerTraced({0}, {1}) ({2})",
                name, value, animator.name);
        animator.SetInteger(name, value);
    }
    public static void SetFloatTraced(this Animator animator, string name, float value)
    {
        if (AnimatorLog.IsLogEnabled)
            AnimatorLog.LogFormatIf(
                animator.GetFloat(name) != value, animator,
                "SetFloat({0}, {1}) ({2})",
                name, value, animator.name);
        animator.SetFloat(name, value);
    }
    /// <summary>
    /// Triggers are logged on every call, with no change check and no IsLogEnabled guard.
    /// </summary>
    public static void SetTriggerTraced(this Animator animator, string name)
    {
        AnimatorLog.LogFormat(
            animator,
            "SetTrigger({0}) ({1})",
            name, animator.name);
        animator.SetTrigger(name);
    }
    public static void ResetTriggerTraced(this Animator animator, string name)
    {
        AnimatorLog.LogFormat(
            animator,
            "ResetTrigger({0}) ({1})",
            name, animator.name);
        animator.ResetTrigger(name);
    }

    #endregion
}
