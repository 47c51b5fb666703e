/*
 * Keeps this object's Canvas or Renderer sorting order at a fixed offset from a reference object's
 * Canvas or Renderer. The reference is set in the inspector or, if auto-search is on, found as the
 * nearest Window on this object or its ancestors. The order is copied once on Start. It is copied
 * again on each WindowManager sorting-order update when the reference holds a Window, and
 * OnDestroy removes that handler.
 */
using System.Linq;
using UnityEngine;
using AM.WindowSystem;
using Unity.Linq;


public class RelativeSortingOrder : MonoBehaviour
{
	[SerializeField]
	private GameObject m_reference;

	[SerializeField]
	private int m_offset;

	[SerializeField]
	private bool m_autoSearchWindow;

	public GameObject Reference
	{
		get
		{
			return m_reference;
		}
	}

	private void Start()
	{
		// search in ancestors
		if (m_reference == null && m_autoSearchWindow)
		{
			// AncestorsAndSelf starts at this object and walks upward, so FirstOrDefault picks the
			// closest Window.
			var window = gameObject.AncestorsAndSelf().OfComponent<Window>().FirstOrDefault();
			if (window != null)
			{
				m_reference = window.gameObject;
			}
		}

		// still fail
		if (m_reference == null)
		{
			// An error is logged only when auto-search was off; a failed auto-search returns
			// silently.
			if (m_autoSearchWindow == false)
				Debug.LogError("Reference value not set in object: " + name);

			return;
		}

		// late update of adjusts
		UpdateSortingOrder();

		// Only a Window reference subscribes; any other reference keeps the value copied above and
		// is never refreshed.
		if (m_reference.GetComponent<Window>() != null)
		{ 
			// rather then call update every frame we can register for the refreshes
			WindowManager.Instance.SortingOrderUpdated += OnSortingOrderUpdated;
		}
	}

	private void OnSortingOrderUpdated()
	{
		UpdateSortingOrder();
	}

	private void UpdateSortingOrder()
	{
		var refCanvas = m_reference.GetComponent<Canvas>();
		var refRenderer = m_reference.GetComponent<Renderer>();

		if (refCanvas == null && refRenderer == null)
			return;

		var adjustCanvas = this.GetComponent<Canvas>();
		var adjustRenderer = this.GetComponent<Renderer>();

		if (adjustCanvas == null && adjustRenderer == null)
			return;

		// A Canvas takes precedence over a Renderer on both sides; e.g. a reference canvas at
		// order 10 with offset 2 sets this canvas, or this renderer if there is no canvas, to 12.
		int sortOrder = 0;

		if (refCanvas != null)
		{
			sortOrder = refCanvas.sortingOrder;
		}
		else if (refRenderer != null)
		{
			sortOrder = refRenderer.sortingOrder;
		}

		if (adjustCanvas != null)
		{
			adjustCanvas.sortingOrder = sortOrder + m_offset;
		}
		else if (adjustRenderer != null)
		{
			adjustRenderer.sortingOrder = sortOrder + m_offset;
		}
	}

	private void OnDestroy()
	{
		if (WindowManager.Initialized)
			WindowManager.Instance.SortingOrderUpdated -= OnSortingOrderUpdated;
	}
}
