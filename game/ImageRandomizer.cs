/*
 * On Awake, assigns a randomly chosen entry of Sprites to the sibling Image component, if there is
 * one.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageRandomizer : MonoBehaviour
{
	public Sprite[] Sprites;

	void Awake()
	{
		var image = this.GetComponent<Image>();
		if (image == null)
		{
			return;
		}
		image.sprite = Sprites[Random.Range(0, Sprites.Length)];
	}
}
