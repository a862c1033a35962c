/*
 * Sets the pixel-perfect camera's reference resolution to a quarter of the screen size, so
 * 1920x1080 gives 480x270.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

public class PixelCamFix : MonoBehaviour
{
	private void Start()
	{
		base.GetComponent<PixelPerfectCamera>().refResolutionX = Mathf.RoundToInt((float)Screen.width * 0.25f);
		base.GetComponent<PixelPerfectCamera>().refResolutionY = Mathf.RoundToInt((float)Screen.height * 0.25f);
	}
}
