/*
 * Camera image effect that shrinks the frame by DownRes bit shifts, runs it through BluredMaterial
 * Iterations times, then writes the result to the destination.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FX_Blur : MonoBehaviour {
	
	public Material BluredMaterial;
	
	[Range(0,100)]
	public int Iterations;
	
	[Range(0,4)]
	public int DownRes;

	// Called by the camera to apply the image effect
	void OnRenderImage (RenderTexture src, RenderTexture dst) {
		// Each shift halves the size, so with DownRes 2 a 1920-wide source becomes 480.
		int width = src.width >> DownRes;
		int height = src.height >> DownRes;
		
		RenderTexture temp1 = RenderTexture.GetTemporary(width, height);
		Graphics.Blit(src, temp1);
		for(int i = 0; i < Iterations;i++) 
		{

			RenderTexture temp2 = RenderTexture.GetTemporary(width, height);

			Graphics.Blit(temp1, temp2,BluredMaterial);
		
			// Releasing the previous texture on each pass keeps one temporary alive between
			// passes. With Iterations 0, the downsampled copy is written unchanged.
			RenderTexture.ReleaseTemporary(temp1);
			temp1 = temp2;
		}
		
		Graphics.Blit(temp1, dst);
		RenderTexture.ReleaseTemporary(temp1);
	}
}
