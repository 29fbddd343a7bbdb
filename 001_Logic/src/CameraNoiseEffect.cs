/*
 * Drives two shader noise layers from float amounts. Each setter pushes its amount to the
 * material, turns the matching shader keyword on above 0.01, and disables the component when
 * neither amount is above 0.01. Awake resolves the property IDs first so the setters and Start can
 * use them. Start then reads the material's outer colour, so later outer changes keep its RGB and
 * only replace the alpha.
 */
using UnityEngine;

public class CameraNoiseEffect : Postprocess
{
    private const string OUTER_NOISE_KEYWORD = "OUTER_NOISE";
    private const string INNER_NOISE_KEYWORD = "INNER_NOISE";
    float outerNoise;
    float innerNoise;

    int outerNoiseId;
    int innerNoiseId;

    Color outerColor = new Color();

    public float OuterNoise
    {
        get { return outerNoise; }
        set
        {
            outerNoise = value;
            // The outer amount travels as the colour's alpha; until Start copies the material
            // colour, RGB stays at the all-zero default.
            outerColor.a = outerNoise;
 
             material.SetColor(outerNoiseId, outerColor);

            if (value > 0.01f)
            {
                material.EnableKeyword(OUTER_NOISE_KEYWORD);
            }
            else
            {
                material.DisableKeyword(OUTER_NOISE_KEYWORD);
            }

            enabled = outerNoise > 0.01f || innerNoise > 0.01f;
        }
    }

    public float InnerNoise
    {
        get { return innerNoise; }
        set
        {
            innerNoise = value;

            // Like the outer setter, this one sends the amount to the shader as _InnerNoiseValue.
            material.SetFloat(innerNoiseId, innerNoise);

            if (value > 0.01f)
            {
                material.EnableKeyword(INNER_NOISE_KEYWORD);
            }
            else
            {
                material.DisableKeyword(INNER_NOISE_KEYWORD);
            }

            enabled = outerNoise > 0.01f || innerNoise > 0.01f;
        }
    }

    void Awake()
    {
        outerNoiseId = Shader.PropertyToID("_OuterNoise");
        innerNoiseId = Shader.PropertyToID("_InnerNoiseValue");
    }

    protected override void Start()
    {
        base.Start();
        outerColor = material.GetColor(outerNoiseId);
        // Any nonzero inner amount set before Start becomes exactly 1, so 0.3 turns on full inner
        // noise.
        SetInnerNoise(innerNoise != 0);
    }

    public void SetInnerNoise(bool value)
    {
        innerNoise = value ? 1 : 0;
        if (material != null)
        {
            if (value)
                material.EnableKeyword(INNER_NOISE_KEYWORD);
            else
                material.DisableKeyword(INNER_NOISE_KEYWORD);

            material.SetFloat(innerNoiseId, value ? 1 : 0);

        }
    }
}
