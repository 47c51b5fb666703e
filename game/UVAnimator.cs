using UnityEngine;

//  ============  UVAnimator  ============
// - animates texture on material with UV mapping
public class UVAnimator : MonoBehaviour
{	
	public float USpeed;
	public float VSpeed;
	
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		Vector2 offset = GetComponent<Renderer>().material.mainTextureOffset;
		offset += new Vector2(USpeed * Time.deltaTime, VSpeed * Time.deltaTime);
		// Modulo keeps the offset within (-1, 1), so it does not grow without bound during long
		// runs.
		offset.x = offset.x % 1f;
		offset.y = offset.y % 1f;
		GetComponent<Renderer>().material.mainTextureOffset = offset;
	}
}
