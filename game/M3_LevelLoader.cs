/*
 * Loads one MetaMatch3Level and serves its settings to the board code. LoadData must run before
 * the other members: it clears the held descriptors, optionally switches level, prepares the
 * level's runtime state, then caches the descriptor list and board size. The other methods read
 * the current level directly; the ref getters keep the caller's values for elements the level does
 * not use.
 */
using System.Collections.Generic;
using UnityEngine;
using static M3_Utils.M3_Helpers;
using Direction = M3_Utils.Direction;

public class M3_LevelLoader : MonoBehaviour
{
	private List<M3_FieldDescriptor> m_fieldDesciptors = new List<M3_FieldDescriptor>();

	public MetaMatch3Level      Match3Level { get; set; }
	public List<M3_FieldDescriptor> Descriptors => m_fieldDesciptors;
	public int                  FieldsCount => m_fieldDesciptors.Count;
	public Vector2Int           BoardSize { get; private set; } = new Vector2Int(0, 0);
	public bool                 IsBoosterTutorialLevel => Match3Level.IsBoosterTutorialLevel;
	public bool                 AllowDragonSpecialOrbs => Match3Level.AllowDragonSpecialOrbs;

	public void LoadData(MetaMatch3Level metaM3level)
	{
		ReleaseData();

		// A null argument keeps the level already in Match3Level, so LoadData(null) reloads the
		// current level; Match3Level must then already be set.
		if (metaM3level != null)
		{
			Match3Level = metaM3level;
		}

		Match3Level.PrepareRuntimeState();

		LoadBoard();

		BoardSize = GetBoardSize();
	}

	private void LoadBoard()
	{
		m_fieldDesciptors = Match3Level.FieldsDefinition;
	}

	public M3_FieldDescriptor GetDescriptor(int index)
	{
		// Out-of-range indices, negatives included, get a fresh default descriptor instead of an
		// exception; its TeleportIndex and OrbColor are -1, meaning no teleport and a random
		// color.
		if (index < 0 || index >= m_fieldDesciptors.Count)
			return new M3_FieldDescriptor();
		return m_fieldDesciptors[index];
	}

	public M3_FieldDescriptor GetDescriptor(M3_Field field)
	{
		return GetDescriptor(field.Index);
	}

	public bool FieldIsTeleport(M3_Field field)
	{
		// A negative TeleportIndex means no teleport link, so fields outside the descriptor list
		// never count as teleports.
		return GetDescriptor(field).TeleportIndex >= 0;
	}

	public void GetMajorityBalance(out List<float> start, out List<float>end, out List<float> alternativeEnd)
	{
		start = Match3Level.MajorityBalance.Start;
		end = Match3Level.MajorityBalance.End;
		alternativeEnd = Match3Level.MajorityBalance.AlternativeEnd;
	}

	public void GetGoalsBalance(out List<float>start,out List<float>end,out List<float>alternativeEnd)
	{
		start = Match3Level.GoalsBalance.Start;
		end = Match3Level.GoalsBalance.End;
		alternativeEnd = Match3Level.GoalsBalance.AlternativeEnd;
	}

	public void GetColorBalance(out List<float> start, out List<float> end, out List<float> alternativeEnd)
	{
		start = Match3Level.ColorBalance.Start;
		end = Match3Level.ColorBalance.End;
		alternativeEnd = Match3Level.ColorBalance.AlternativeEnd;
	}

	/// <summary>
	/// Both ref values are overwritten only when BirdsMaxCount is positive; otherwise the caller's
	/// defaults stay as passed in.
	/// </summary>
	public void GetBirdsData(ref List<int> birdsColumns, ref int maxBirdsCount)
	{
		if (Match3Level.BirdsMaxCount > 0)
		{
			maxBirdsCount = Match3Level.BirdsMaxCount;
			birdsColumns = Match3Level.BirdsColumns;
		}
	}

	public void GetFeathersData(ref List<int> featherColumns, ref int maxFeathersCount)
	{
		if (Match3Level.FeathersMaxCount > 0)
		{
			maxFeathersCount = Match3Level.FeathersMaxCount;
			featherColumns = Match3Level.FeathersColumns;
		}
	}

	/// <summary>
	/// Unlike birds and feathers, the max count is always written, even when 0; the start and end
	/// column lists are replaced only when it is positive.
	/// </summary>
	public void GetSquidsData(ref List<int> squidStartColumns, ref List<int> squidEndColumns, ref int maxSquidsCount)
	{
		maxSquidsCount = Match3Level.MaxDescendingOrbs;
		if (maxSquidsCount > 0)
		{
			squidEndColumns = Match3Level.SpecialSpotsBottomLine;
			squidStartColumns = Match3Level.SpecialSpotsTopLine;
		}
	}

	public void GetMelonsData(int melonsCount, out List<Vector2Int> melonsSize, out List<bool> rotatePermissions)
	{
		rotatePermissions = Match3Level.AllowRotate;

		melonsSize = Match3Level.Melons;
	}

	/// <summary>
	/// Same pattern as squids: maxLicoriceCount is always written, while the columns, start stage
	/// and fall probability keep the caller's values unless the count is above 0.
	/// </summary>
	public void GetLicoriceData(ref List<int> licoriceStartColumns, ref int maxLicoriceCount, ref int licoriceStartStage, ref float licoriceFallProbability)
	{
		maxLicoriceCount = Match3Level.LicoriceMaxCount;
		if (maxLicoriceCount > 0)
		{
			licoriceStartColumns = Match3Level.LicoriceColumns;
			licoriceStartStage = Match3Level.LicoriceStartStage;
			licoriceFallProbability = Match3Level.LicoriceFallProbability;
		}
	}

	public void GetCloudsData(ref int cloudStartStage)
	{
		cloudStartStage = Match3Level.CloudsDefaultStage;
	}

	public void GetSpawnerData(ref int spawnCount)
	{
		spawnCount = Match3Level.SpawnerSpawnCount;
	}

	private Vector2Int GetBoardSize()
	{
		return Match3Level.BoardSize;
	}

	public int GetBackgroundIndex()
	{
		return Match3Level.GameBackgroundIndex;
	}

	public bool GetFinalCascadeIsActive()
	{
		return Match3Level.ShowFinalCascade;
	}

	public bool GetShowGravityVisualisation()
	{
		return Match3Level.ShowGravityVisualisation;
	}

	public void ReleaseData()
	{
		m_fieldDesciptors = null;
	}
}
