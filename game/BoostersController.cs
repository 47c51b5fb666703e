/*
 * Lets the player pick and spend boosters (power-ups) before and during a match-3 level. Static
 * helpers read the boosters straight from the meta data to suggest one or to charge one unit of
 * each selected booster. Taps on a booster either open a purchase window when it has run out or
 * toggle its selection. When the level starts, ActivateIfSelected turns a selected booster into
 * its board effect. Every tap is reported through the power-up event stream shared with the base
 * class.
 */
using System.Collections.Generic;
using System.Linq;
using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using UniRx;
using Object = UnityEngine.Object;

public class BoostersController : PowerUpsController
{
    /// <summary>
    /// Read from the current meta data on each use, so boosters reloaded by a restart are the ones
    /// seen.
    /// </summary>
    private static IEnumerable<MetaBooster> s_boosters => Meta.EarlyInstance.FindObjects<MetaBooster>();

    public MetaBooster GetObject()
    {
        return m_resource as MetaBooster;
    }

    /// <summary>
    /// Picks the available, unlocked booster with the lowest UnlockOnLevel, or null when no booster
    /// qualifies.
    /// </summary>
    public static MetaBooster GetSuggestedBooster()
    {
        return s_boosters.Where(t => t.Available && !t.Locked)
            .OrderBy(t => t.UnlockOnLevel)
            .FirstOrDefault();
    }

    /// <summary>
    /// Returns null without spending anything while the resource controllers are not ready.
    /// Otherwise it takes one unit of each selected booster from its registered controller and
    /// returns those boosters.
    /// </summary>
    public static List<MetaBooster> TakeSelectedBoosters()
    {
        var boosters = s_boosters.Where(b => b.Selected).ToList();
        if (!MetaControllers.Initialized)
            return null;

        var controllers = MetaControllers.Instance;
        foreach (var data in boosters)
        {
            controllers.Get(data.Type)?.Take(1);
        }

        return boosters;
    }

    /// <summary>
    /// The context argument is not passed on to the base call.
    /// </summary>
    public override void OnInteract(object context = null)
    {
        base.OnInteract();
        var booster = GetObject();
        if (booster == null)
            return;

        // Locked or unavailable boosters skip both the purchase and selection branches, but the
        // tap is still reported below.
        if (!booster.Locked && booster.Available)
        {
            // With zero left, the tap opens the refill purchase window instead of selecting. If
            // the window manager is not ready, nothing happens.
            if (booster.Count == 0 && WindowManager.Initialized)
            {
                WindowManager.Instance.OpenWindow<MetaWindow_PowerUpPurchase>(booster.RefillBundle);
            }
            else
            {
                booster.Selected = !booster.Selected;
                if (booster.Selected && !booster.EverSelected)
                    booster.EverSelected = true;
            }
        }

        m_onPowerUpInteract?.OnNext(booster);
    }

    /// <summary>
    /// Returns false only when there is no booster or it is not selected. A selected booster of any
    /// other type still returns true without a board effect.
    /// </summary>
    public bool ActivateIfSelected(M3_SpecialOrbMode m3SpecialMode)
    {
	    var booster = GetObject();
	    if (booster == null || !booster.Selected)
		    return false;

	    booster.EverUsed = true;
	    MetaManager.RequestSaveIfHasInstance();

	    switch (Type)
	    {
		    case MetaResourceType.DoubleFlies:
			    m3SpecialMode.ActivateDoubleFishPowerUp();
			    break;
		    case MetaResourceType.Cameleon:
		    case MetaResourceType.BombAndLine:
			    // On the first try of a booster tutorial level, these two boosters count as
			    // activated but no piece is created on the board.
			    if (MetaMatch3Level.CurrentLevel.m_levelData.m_isBoosterTutorialLevel 
			        && MetaMatch3Level.CurrentLevel.Tries == 1)
				    return true;
			    
			    if (Type == MetaResourceType.BombAndLine)
				    m3SpecialMode.CreateBombAndLinePowerUp();
			    else 
				    m3SpecialMode.CreateCameleonPowerUp();
			    break;
	    }

	    return true;
    }
}
