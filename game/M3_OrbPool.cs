/*
 * Singleton pool that gives out orb views, reusing an inactive instance of the same prefab,
 * matched by HashCode, before instantiating a new one. Views go under one of seven container
 * objects chosen by M3_PrefabParent, or under an orb's view for overlay components. Returned views
 * are reset and deactivated rather than destroyed unless the pool is disabled or destruction is
 * forced.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class M3_OrbPool : MonoBehaviour
{
	public enum M3_PrefabParent
	{
		OrbParent,
		UnderlayParent,
		MelonParent,
		CageParent,
		PipesParent,
		CreateSpecialOrbParent,
		IceParent
	}

	[SerializeField]
	private bool m_poolEnabled = true;

	[SerializeField]
	private GameObject m_orbParent;

	[SerializeField]
	private GameObject m_underlayParent;

	[SerializeField]
	private GameObject m_melonParent;

	[SerializeField]
	private GameObject m_cageParent;

	[SerializeField]
	private GameObject m_iceParent;

	[SerializeField]
	private GameObject m_pipesParent;

	[SerializeField]
	private GameObject m_createSpecialOrbParent;

	private Dictionary<int, List<M3_OrbView>> m_orbViews = new Dictionary<int, List<M3_OrbView>>();

	private GameObject[] m_parents;

	public static M3_OrbPool Instance { get; private set; }

	private void Awake()
	{
		// Array order must match the enum order, because callers index it with (int)parent.
		m_parents = new GameObject[7]
		{
			m_orbParent,
			m_underlayParent,
			m_melonParent,
			m_cageParent,
			m_pipesParent,
			m_createSpecialOrbParent,
			m_iceParent
		};
	}

	private void OnEnable()
	{
		// A second enabled pool replaces the first, logging an error.
		if (Instance != null)
		{
			Debug.LogError("OrbPool OnEnable: Instance of Orb Pool is not empty.");
		}
		Instance = this;
	}

	private void OnDisable()
	{
		if (Instance != this)
		{
			Debug.LogError("OrbPool OnDisable: Instance of Orb Pool is not equal of 'this'");
		}
		Instance = null;
	}

	public M3_OrbView CreateOrbView(M3_Orb orb)
	{
		return CreateOrbView(orb.Position, orb.Prefab);
	}

	public M3_OrbView CreateOrbView(Vector2 position, M3_OrbView prefab)
	{
		return CreateOrbView(position, prefab, M3_PrefabParent.OrbParent);
	}

	public M3_OrbView CreateOrbView(Vector2 position, M3_OrbView prefab, M3_PrefabParent parent)
	{
		return CreateView(position, prefab, m_parents[(int)parent]);
	}

	public M3_OrbView CreateOrbComponent(Vector2 position, M3_OrbView prefab, M3_Orb parent)
	{
		// Components hang under the orb's view object, so they cannot be created without one.
		if (parent == null || parent.View == null)
		{
			return null;
		}
		return CreateView(position, prefab, parent.View.gameObject);
	}

	private M3_OrbView CreateView(Vector2 position, M3_OrbView prefab, GameObject parent)
	{
		M3_OrbView m3_OrbView = null;
		if (prefab == null)
		{
			Debug.LogError("M3_OrbPool.CreateView: Someting went wrong, prefab is null");
			return null;
		}
		// With pooling off, this lookup is skipped and every call instantiates a new view.
		if (m_poolEnabled && m_orbViews.ContainsKey(prefab.HashCode))
		{
			m3_OrbView = m_orbViews[prefab.HashCode].FirstOrDefault((M3_OrbView v) => !v.gameObject.activeSelf);
		}
		if (m3_OrbView == null)
		{
			m3_OrbView = Object.Instantiate(prefab, parent.transform);
			m3_OrbView.ResetView();
			// New instances are listed immediately although active; they become reusable once
			// DestroyOrbView deactivates them.
			if (m_poolEnabled)
			{
				if (!m_orbViews.ContainsKey(prefab.HashCode))
				{
					m_orbViews.Add(prefab.HashCode, new List<M3_OrbView>
					{
						m3_OrbView
					});
				}
				else
				{
					m_orbViews[prefab.HashCode].Add(m3_OrbView);
				}
			}
		}
		// A reused view may still sit under another container from its earlier use.
		if (m3_OrbView.transform.parent != parent.transform)
		{
			m3_OrbView.transform.SetParent(parent.transform);
		}
		m3_OrbView.gameObject.SetActive(value: true);
		m3_OrbView.Position = position;
		return m3_OrbView;
	}

	public void CreatePrefab(Vector2 position, GameObject prefab, M3_PrefabParent parent)
	{
		// These instances are neither pooled nor referenced afterwards.
		GameObject obj = Object.Instantiate(prefab, m_parents[(int)parent].transform);
		obj.gameObject.SetActive(value: true);
		obj.transform.position = new Vector3(position.x, position.y, obj.transform.position.z);
	}

	public void DestroyOrbView(M3_OrbView view, bool forceDestroy = false)
	{
		// Pooled views are reset and hidden instead of destroyed; forceDestroy removes the object
		// and its list entry.
		if (m_poolEnabled && !forceDestroy)
		{
			view.ResetView();
			view.gameObject.SetActive(value: false);
		}
		else
		{
			foreach (List<M3_OrbView> list in m_orbViews.Values)
			{
				list.Remove(view);
			}
			Object.DestroyObject(view.gameObject);
		}
	}

	public void MoveToParent(M3_OrbView view, M3_PrefabParent parent)
	{
		// A null view is ignored.
		if (!(view == null))
		{
			view.transform.SetParent(m_parents[(int)parent].transform);
		}
	}
}
