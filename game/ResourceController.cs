/*
 * Wraps one MetaResource and changes its Count through Add and Take under the limit and
 * availability rules. Take first asks the virtual CanTakeForFree and HandleMissingResource hooks,
 * so subclasses can allow free use or change the shortage check. The base shortage check opens a
 * shop or not-enough window for some types. OnInteract opens a window chosen by Type. The cheat
 * methods change Count without the checks of Add and Take.
 */
using System;
using MetaModel;
using AM.WindowSystem;
using UnityEngine;

public class ResourceController
{
    protected MetaResource m_resource;

    public MetaResourceType Type { get; private set; }

    public                  MetaResource GetObject() { return m_resource; }
    /// <summary>
    /// Must be called before use; until then GetObject is null and Add and Take return false.
    /// </summary>
    public virtual void Initialize(MetaResource resource)
    {
        m_resource = resource;
        Type = resource.Type;
    }

    public virtual bool Add(int value)
    {
        var obj = GetObject();

        if(obj == null)
            return false;

        // An add of zero is rejected, which also skips the timer handling in subclasses.
        if(value == 0)
        {
            return false;
        }

        // The count is clamped to the limit: Limit 5, Count 4, add 3 gives 5, and the excess is
        // lost. The method still returns true.
        if (obj.Limit != null && obj.Count + value > obj.Limit)
        {
            obj.Count = obj.Limit.Value;
        }
        else
        {
            obj.Count += value;
        }

        return true;
    }

    public virtual bool Take(int value)
    {
        var obj = GetObject();
        
        if(obj == null)
            return false;
        
        // A free take succeeds without changing Count or Spent.
        if(CanTakeForFree())
            return true;

        // True here means the take cannot go ahead.
        if(HandleMissingResource(value))
        {
            return false;
        }

        obj.Count -= value;
        // Spent adds up every amount actually taken.
        obj.Spent += value;

        return true;
    }

    protected virtual bool CanTakeForFree() { return false; }

    protected virtual bool HandleMissingResource(int count)
    {
        var obj = GetObject();

        if(obj == null)
            return true;

        // Handle not enough objects
        if(obj.Count >= count)
            return false;

        // Power-ups and coins open the shop with the required count, and flames open their own
        // window. Other types just fail with no window.
        if(obj is MetaPowerUp || obj.Type == MetaResourceType.Coins)
        {
            var context = new ShopWindowContext() { Resource = obj, RequiredCount = count};
            AM.Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_Shop>(context);
        }
        else if(obj.Type == MetaResourceType.Flames)
        {
            AM.Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_NotEnoughFlames>();
        }

        return true;
    }

    public virtual void OnInteract(object context = null)
    {
        // Nothing opens until the window manager exists, or for types not listed here. Tickets
        // ignore the context.
        if(AM.Singleton<WindowManager>.Initialized)
        {
            if(Type == MetaResourceType.Flames)
                AM.Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_MainLoop>(context);
            else if(Type == MetaResourceType.Lives)
                AM.Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_NoMoreLives>(context);
            else if(Type == MetaResourceType.Coins)
                AM.Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_Shop>(context);
            else if(Type == MetaResourceType.DChLives)
                AM.Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_DChLives>(context);
            else if(Type == MetaResourceType.Tickets)
                AM.Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_GetTickets>();
        }
    }

    public virtual void Reset()
    {
        var obj = GetObject();

        if(obj == null || obj.Count == 0)
            return;

        obj.Count = 0;
    }

    public int Count()
    {
        var obj = GetObject();

        if(obj == null)
            return 0;

        return obj.Count;
    }

    //CHEATS
    public virtual void CheatAdd(int value)
    {
        // Unlike Add, there is no null or zero check, but the limit clamp is the same.
        var obj = GetObject();

        if(obj.Limit != null && obj.Count + value > obj.Limit)
            obj.Count = obj.Limit.Value;
        else
            obj.Count += value;
    }

    public virtual void CheatTake(int value)
    {
        var obj = GetObject();

        obj.Count -= value;
        // Unlike Take, the count is clamped at zero and Spent is untouched.
        obj.Count = obj.Count < 0 ? 0 : obj.Count;
    }

    public void CheatResetCount()
    {
        var obj = GetObject();
        // Restores the resource's InitialCount.
        obj.Count = obj.InitialCount;
    }
    //CHEATS
}
