/*
 * Renders the camera at a fixed Width×Height resolution and scales the result onto the screen.
 * OnPreRender swaps in a render texture created on first use, and OnPostRender restores the
 * original target and blits to the screen. OnDisable releases the texture, so changes to Width or
 * Height take effect only after a disable.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
class CameraDownsampleEffect : MonoBehaviour
{
	
	Camera _camera;
	RenderTexture downsampleTarget;
	RenderTexture originalTarget;

	public int Width = 1600;
	public int Height = 900;

	void Awake()
	{
		_camera = GetComponent<Camera>();
	}


	void OnPreRender()
	{
		float aspect = _camera.aspect;
		originalTarget = _camera.targetTexture;

		if (downsampleTarget == null)
		{
			downsampleTarget = new RenderTexture(
				Width, Height,
				24,
				_camera.allowHDR ? RenderTextureFormat.DefaultHDR : RenderTextureFormat.Default
				);
			downsampleTarget.filterMode = FilterMode.Bilinear;
			downsampleTarget.anisoLevel = 1;
			downsampleTarget.autoGenerateMips = false;
			downsampleTarget.wrapMode = TextureWrapMode.Clamp;
		}
		
		_camera.targetTexture = downsampleTarget;

		// Putting back the aspect read before the swap keeps the screen's aspect rather than the
		// texture's.
		_camera.aspect = aspect;
	}

	void OnDisable()
	{
		if (downsampleTarget != null)
		{
			downsampleTarget.Release();
			downsampleTarget = null;
		}
	}

	void OnPostRender()
	{
		// The camera's own target is restored first, so the null destination blits to the screen,
		// scaling the low-resolution image with bilinear filtering.
		_camera.targetTexture = originalTarget;
		Graphics.Blit(downsampleTarget, null);
	}
}
