/*
 * A resource that players can select, that can be locked and is unlocked at a configured level,
 * and that is refilled through a product bundle. It also keeps flags for whether it was ever
 * selected or used. MetaAwake re-applies the initial lock after the base resource count is reset.
 */
using UnityEngine;
using AM.LazySystem;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.Workbook;
using JetBrains.Annotations;
using Sirenix.OdinInspector;

namespace MetaModel
{
	[WorkbookLoad("PowerUps")]
	[WorkbookAssetPath("PwrUps")]
    public class MetaPowerUp : MetaResource
    {
	    #region Inspector Variables

	    [SerializeField] private LocaleString m_description;
	    [SerializeField] private bool m_initiallyLocked;
	    [SerializeField, Required] private MetaProduct m_refillBundle;
	    [SerializeField, Required] private M3_LevelData m_unlockLevel;
	    
	    [SerializeField] private string m_analyticName;
	    
	    #endregion Inspector Variables

	    #region Runtime Variables

	    /// <summary>
	    /// m_selected and m_available are not tagged, unlike the flags below; m_available starts as
	    /// true.
	    /// </summary>
	    private bool m_selected;
		[MetaData] private bool m_locked;
		[MetaData] private bool m_everSelected;
		[MetaData] private bool m_everUsed;
		private bool m_available = true;

		#endregion Runtime Variables

		#region Properties
		[UsedImplicitly]
		public string Description => m_description;
		public string AnalyticName => m_analyticName;
		public MetaProduct RefillBundle => m_refillBundle;
		/// <summary>
		/// Looks through the main level path for the level whose data matches the unlock level and
		/// returns its Number, or -1 when no level matches.
		/// </summary>
		public int UnlockOnLevel
		{
			get
			{
				var foundLevel = MetaLevelPath.MainPath.Levels.Find(x => x.m_levelData == m_unlockLevel);
				if (!foundLevel) return -1;
				return foundLevel.Number;
			}
		}

		public bool Selected
		{
			get => m_selected;
			set => PropertySetter(ref m_selected, value);
		}
		public bool EverSelected
		{
			get => m_everSelected;
			set => PropertySetter(ref m_everSelected, value);
		}
		public bool EverUsed
		{
			get => m_everUsed;
			set => PropertySetter(ref m_everUsed, value);
		}
		public bool Locked
		{
			get => m_locked;
			set => PropertySetter(ref m_locked, value);
		}
		public bool Available
		{
			get => m_available;
			set => PropertySetter(ref m_available, value);
		}
		#endregion Properties

		/// <summary>
		/// Runs after the base sets Count to its initial value, then resets the lock to the
		/// inspector default.
		/// </summary>
		protected override void MetaAwake()
		{
			base.MetaAwake();
			m_locked = m_initiallyLocked;
		}
    }
}
