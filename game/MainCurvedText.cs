/*
 * When Start runs, caches this object's TextMeshProCurve and every TextMeshProCurve in its
 * hierarchy, including its own; it also runs in edit mode.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(TextMeshProCurve))]
[DisallowMultipleComponent]
public class MainCurvedText : MonoBehaviour
{
	private TextMeshProCurve templateCurve;
	private TextMeshProCurve[] targetCurves;
	
	private void Start()
	{
		templateCurve = GetComponent< TextMeshProCurve >();
		targetCurves = GetComponentsInChildren< TextMeshProCurve >();
	}
}
