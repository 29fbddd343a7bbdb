/*
 * Applies a multi-pass material to the camera image. Start turns the component off when image
 * effects aren't supported and copies the assigned material, so changes to the copy don't reach
 * the asset. UpdateEnabled then keeps the component on only if the shader exists and is supported.
 * OnRenderImage chains every pass but the last through temporary textures the size of the source,
 * and the last pass writes to destination.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class Postprocess : MonoBehaviour {
	
	public Material material;

	private RenderTexture forcedRenderTexture;
	
	public RenderTexture ForcedRenderTexture
	{
		get { return forcedRenderTexture; }
		set { forcedRenderTexture = value; }
	}

	public FilterMode SourceFilterMode;

	protected virtual void Start()
    {
        // Disable if we don't support image effects
        if (!SystemInfo.supportsImageEffects) {
            enabled = false;
            return;
        }

        if (material == null) {
            Debug.LogWarning("Postprocess doesn't have any assigned material");
        }
        else {
        	material = new Material(material);
		}
        // Start things up
        UpdateEnabled();
    }
	
	protected void UpdateEnabled()
	{
		enabled = CheckEnabled();
	}
	
    protected virtual bool CheckEnabled()
    {
		if(material == null)
			return false;
		
		if (!material.shader || !material.shader.isSupported) {
			return false;
		}
        
        return true;
    }

    protected virtual void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
		
		// When set, the forced texture replaces the camera image as the first input.
		RenderTexture rt = forcedRenderTexture != null?forcedRenderTexture:source;

		source.filterMode = SourceFilterMode;
		
		// Example: three passes run passes 0 and 1 into temporaries and pass 2 into destination;
		// one pass blits straight from the input.
		for (int i=0;i<material.passCount-1;i++)
		{
			RenderTexture rtemp = RenderTexture.GetTemporary(source.width, source.height, 0, source.format);
			rtemp.filterMode = SourceFilterMode;
			Graphics.Blit(rt, rtemp, material, i);
			if(i > 0)
			{
				RenderTexture.ReleaseTemporary(rt); // release last temp if not the original image or current temp
			}
			rt = rtemp;
		}
		
		Graphics.Blit(rt, destination, material, material.passCount-1); // last pass 
		
		if(material.passCount > 1)
			RenderTexture.ReleaseTemporary(rt); // release last temp if not the original image
    }
	

}
