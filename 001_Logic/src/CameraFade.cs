/*
 * Looks up the _FadeValue shader property id once and writes fade amounts to it as a global shader
 * float.
 */
using UnityEngine;

public static class CameraFade
{
    private static int fadeShaderId;

    static CameraFade()
    {
        fadeShaderId = Shader.PropertyToID("_FadeValue");
    }

    public static void SetFade(float fadeValue)
    {
        Shader.SetGlobalFloat(fadeShaderId, fadeValue);
    }
}
