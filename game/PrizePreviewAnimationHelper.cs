/*
 * Sizes an expandable prize panel from the number of prize elements and plays a staggered
 * punch-scale wave over those elements.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class PrizePreviewAnimationHelper : MonoBehaviour
{
	[SerializeField]
	Vector2 targetSizeDeltaForOne;

	[SerializeField]
	Vector2 nextElementsSizeDeltaOffset;

	[SerializeField]
	ExpandablePanel panel;

	[SerializeField]
	List<Transform> elementParents;

	public void CalculateTargetSizeDelta()
	{
		// Sums the children of every parent: 3 children with base (100, 50) and offset (40, 0)
		// give (100, 50) + (40, 0) × 2 = (180, 50).
		int counter = 0;
		foreach (var elementParent in elementParents)
		{
			counter += elementParent.childCount;
		}

		Vector2 sizeDelta = targetSizeDeltaForOne;

		// Zero or one child both give the base size.
		if (counter > 1)
		{
			sizeDelta += nextElementsSizeDeltaOffset * (counter - 1);
		}

		panel.SetExpandedSizeDelta(sizeDelta);
	}

	public void StartChildrenWave()
	{
		// Stops any wave already running, so a new call restarts the wave from the first element.
		StopAllCoroutines();

		StartCoroutine(ChildrenWave());
	}

	IEnumerator ChildrenWave()
	{
		foreach (var elementParent in elementParents)
		{
			foreach (Transform child in elementParent)
			{
				// Killing the child's tweens keeps repeated punches from stacking on top of each
				// other.
				child.DOKill();

				child.DOPunchScale(new Vector3(0.15f,0.15f,0.15f), 0.5f);

				// Children punch one after another, 0.1s apart, in parent order and then in child
				// order.
				yield return new WaitForSeconds(0.1f);
			}
		}

		yield return null;
	}
}
