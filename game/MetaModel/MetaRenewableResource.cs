/*
 * A resource that refills over time. It stores the next refill moment and an optional end time for
 * unlimited energy, and works out both remaining spans against MetaTimeManager's current UTC time.
 */
using System;
using AM.MetaSystem;
using AM;
using Sirenix.OdinInspector;
using UnityEngine;

namespace MetaModel
{
    public class MetaRenewableResource : MetaResource
    {
	    /// <summary>
	    /// Refill time must be greater than zero, as the inspector validation enforces.
	    /// </summary>
	    [SerializeField, ValidateCount(0, Operators.Greater, null, InfoMessageType.Error)]
	    private float m_refillTime;
	    [MetaData] private DateTime? m_nextRefillTime;
	    [MetaData] private DateTime? m_unlimitedEnergyEndTime;
	    
	    public DateTime? NextRefillTime
	    {
		    get => m_nextRefillTime;
		    set => PropertySetter(ref m_nextRefillTime, value);
	    }
	    
	    /// <summary>
	    /// Zero when no refill is scheduled; otherwise the span is not clamped, so a refill due at
	    /// 12:00 read at 12:05 gives minus five minutes.
	    /// </summary>
	    public TimeSpan NextRefillTimeSpan
	    {
		    get
		    {
			    if (m_nextRefillTime == null) return TimeSpan.Zero;
			    return m_nextRefillTime.Value - Singleton<MetaTimeManager>.Instance.utcNow;
		    }
	    }
	    
	    public DateTime? UnlimitedEnergyEndTime
	    {
		    get => m_unlimitedEnergyEndTime;
		    set => PropertySetter(ref m_unlimitedEnergyEndTime, value);
	    }

	    /// <summary>
	    /// True whenever an end time is stored, even one already in the past.
	    /// </summary>
	    public bool UnlimitedEnergy => m_unlimitedEnergyEndTime != null;

	    public TimeSpan UnlimitedEnergyRemainingTime
	    {
		    get
		    {
			    if (m_unlimitedEnergyEndTime == null) return TimeSpan.Zero;
			    return m_unlimitedEnergyEndTime.Value - Singleton<MetaTimeManager>.Instance.utcNow;
		    }
	    }

	    public float RefillTime => m_refillTime;
    }
}
