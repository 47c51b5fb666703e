/*
 * Persists a camera world position as a three-float array and keeps session-only values: a
 * level-start camera position, first-island bounds and per-decoration view targets. The saved
 * position is parsed lazily on first read and cached. SetCameraWorldPosition updates both the
 * cache and the stored array through the CameraPosition meta property.
 */
using System;
using System.Collections.Generic;
using AM.MetaSystem;
using JetBrains.Annotations;
using MetaModel;
using UnityEngine;
using Sirenix.OdinInspector;

[CreateAssetMenu(fileName = "MetaCamera", menuName = "Meta/MetaCamera")]
public class MetaCamera : MetaObject
{
	#region Config
	[MetaData(null, 0)]
	private float[] m_cameraWorldPosition;
	
	/// <summary>
	/// Set on the first parse even when parsing yields null, so a missing or short array is not
	/// re-read on later calls.
	/// </summary>
	private bool       isValueParsed;
	private Vector3?   parsedCameraPosition;
	private Vector3?   levelStartedPosition;

	[Obsolete("Temporary solution. Use VIL-2558 instead")]
	private Bounds     m_firstIslandsBounds;

	[ShowInInspector]
	[Obsolete("Temporary solution. Use VIL-2558 instead")]
	private Dictionary<MetaDecorationWithVariants, Vector3> m_decorationsView; 
	
	#endregion

	private float[] CameraPosition
	{
		set => PropertySetter(ref m_cameraWorldPosition, value, MetaProperties.CameraPosition);
	}

	[Obsolete("Temporary solution. Use VIL-2558 instead")]
	public Bounds FirstIslandsBounds => m_firstIslandsBounds;

	[Obsolete("Temporary solution. Use VIL-2558 instead")]
	public Dictionary<MetaDecorationWithVariants, Vector3> DecorationsView => m_decorationsView;

	#region MonoBehaviour

	[UsedImplicitly]
	private void MetaAwake()
	{
		// The dictionary exists only after MetaAwake; before that RegisterDecorationView silently
		// does nothing.
		m_decorationsView = new Dictionary<MetaDecorationWithVariants, Vector3>();
	}

	#endregion

	public Vector3? GetSavedCameraWorldPosition()
	{
		if (!isValueParsed)
		{
			parsedCameraPosition = ParseCameraWorldPosition();
		}

		return parsedCameraPosition;
	}

	public void SetCameraWorldPosition(Vector3 position)
	{
		parsedCameraPosition = position;
		// Writes x, y, z in that order, matching the indices ParseCameraWorldPosition reads back.
		CameraPosition = new float[] { position.x, position.y, position.z };
	}

	public void SetLevelStartedCameraWorldPosition(Vector3? position)
	{
		levelStartedPosition = position;
	}

	public Vector3? GetLevelStartedCameraWorldPosition()
	{
		return levelStartedPosition;
	}

	private Vector3? ParseCameraWorldPosition()
	{
		isValueParsed = true;

		// Null or fewer than three values gives null. Extra elements beyond index 2 are ignored,
		// so {1, 2, 3, 4} parses as (1, 2, 3).
		if (m_cameraWorldPosition == null || m_cameraWorldPosition.Length < 3)
		{
			return null;
		}

		return new Vector3(m_cameraWorldPosition[0], m_cameraWorldPosition[1], m_cameraWorldPosition[2]);
	}

	[Obsolete("Temporary solution. Use VIL-2558 instead")]
	public void RegisterDecorationView(MetaDecorationWithVariants decoration, Vector3 target)
	{
		if (m_decorationsView == null)
		{
			return;
		}
		
		// Re-registering a decoration overwrites its target, so the last call wins.
		if (m_decorationsView.ContainsKey(decoration))
		{
			m_decorationsView[decoration] = target;
		}
		else
		{
			m_decorationsView.Add(decoration, target);
		}
	}

	[Obsolete("Temporary solution. Use VIL-2558 instead")]
	public void RegisterFirstIslandBounds(Bounds bounds)
	{
		m_firstIslandsBounds = bounds;
	}
}
