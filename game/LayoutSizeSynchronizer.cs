/*
 * Every frame, sets each listed layout element's minimum width and/or height to the largest
 * current sizeDelta among them, so all match the biggest. For example, widths of 80, 120 and 100
 * give all three a minWidth of 120.
 */
using UnityEngine;
using UnityEngine.UI;

public class LayoutSizeSynchronizer : MonoBehaviour
{
	[SerializeField] private LayoutElement[] m_layoutElements;
	[SerializeField] private bool m_synchronizeWidth;
	[SerializeField] private bool m_synchronizeHeight;

	private void Update()
	{
		UpdateLayout();
	}
	
	private void UpdateLayout()
	{
		float width = 0;
		float height = 0;
		foreach (var layoutElement in m_layoutElements)
		{
			var rect = layoutElement.GetComponent<RectTransform>();

			if (m_synchronizeWidth)
			{
				// The minimum width is zeroed before measuring, then rewritten in the second loop.
				layoutElement.minWidth = 0;
				
				if (rect.sizeDelta.x > width)
				{
					width = rect.sizeDelta.x;
				}
			}

			if (m_synchronizeHeight && rect.sizeDelta.y > height)
			{
				layoutElement.minHeight = 0;
				
				if (rect.sizeDelta.y > height)
				{
					height = rect.sizeDelta.y;
				}
			}
		}
		
		foreach (var layoutElement in m_layoutElements)
		{
			if (m_synchronizeWidth)
			{
				layoutElement.minWidth = width;
			}
			if (m_synchronizeHeight)
			{
				layoutElement.minHeight = height;
			}
		}
	}
}
