/*
 * Spawns licorice orbs. Preset licorices come from the field descriptors, and new ones fall into
 * start fields of configured columns during refills. One random roll per user move decides whether
 * spawning is allowed. A count of live licorices caps how many exist, and the orbs deregister
 * through LicoriceRemoved.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class M3_LicoriceMode : M3_Mode
{
    [SerializeField]
	private M3_StageView m_licoricePrefab;
	/// <summary>
	/// Column numbers from the level start at 1, which is why LoadField compares them with x + 1.
	/// </summary>
	private List<int> m_licoriceStartColumns;
	private int m_maxLicoriceCount;
	private int m_licoriceStartStage;
	private float m_licoriceFallProbability;
	private List<M3_Field> m_licoriceStartFields;
	private List<M3_LicoriceOrb> m_licorices;
	private bool m_createLicoricePermission;
	
	public M3_StageView GetLicoricePrefab() { return m_licoricePrefab; }
	private int LicoriceCount => m_licorices==null ? 0 : m_licorices.Count;
    /// <summary>
    /// The mode is active only when the level allows at least one licorice.
    /// </summary>
    public override bool Active => m_maxLicoriceCount > 0;

	public override void Init(M3_LevelLoader loader)
	{
		loader.GetLicoriceData(ref m_licoriceStartColumns, ref m_maxLicoriceCount, ref m_licoriceStartStage, ref m_licoriceFallProbability);
		m_licoriceStartFields = new List<M3_Field>();
		m_licorices = new List<M3_LicoriceOrb>();
		if (m_licoriceStartColumns == null)
			m_licoriceStartColumns = new List<int>();
	}

	public override void LoadField(M3_Field field, M3_FieldDescriptor fieldDescriptor, M3_LevelLoader loader)
	{
		if (!Active)
		{
			return;
		}
		if (field.StartField)
		{
			if (m_licoriceStartColumns.Contains(field.BoardPosition.x+1))
				m_licoriceStartFields.Add(field);
		}
		if (fieldDescriptor.LicoriceStage > 0)
		{
			field.Orb = CreateLicorice(fieldDescriptor.LicoriceStage);
		}
	}

	private M3_LicoriceOrb CreateLicorice(int stage)
	{
		M3_LicoriceOrb licorice = new M3_LicoriceOrb(this,stage);
		m_licorices.Add(licorice);
		return licorice;
	}

	public override void BoardCreated()
	{
		if (Active)
		{
			// The first roll happens at board creation and later rolls follow each user move; the
			// moves-left argument is ignored.
			UpdateCreatePermission(0);
			M3_EventSystem.OnUserPerformedMove+=UpdateCreatePermission;
		}
	}

	private void UpdateCreatePermission(int movesLeft)
	{
		// With a fall probability of 0.3, a draw of 0.25 permits spawning until the next move and
		// a draw of 0.4 forbids it.
		m_createLicoricePermission=M3_Board.Instance.RandomController.rand.uniform<m_licoriceFallProbability;
	}

	public override bool CreateOrb(M3_Field field)
	{
		// While spawning is permitted, several licorices may spawn in the same move up to the cap.
		// In an inactive mode no start fields were collected, so this returns false.
		if (!m_createLicoricePermission ||
		    LicoriceCount >= m_maxLicoriceCount ||
		    !m_licoriceStartFields.Contains(field))
		{
			return false;
		}
		field.Orb = CreateLicorice(m_licoriceStartStage);
		return true;
	}

	public override int GetFishPriority(M3_Orb orb)
	{
		return 0;
	}

	public void LicoriceRemoved(M3_LicoriceOrb licorice)
	{
		m_licorices.Remove(licorice);
	}
}
