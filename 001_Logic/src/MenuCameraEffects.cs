/*
 * Before the base camera effects start, loads the menu LUT and enables it at full contribution in
 * the colour-grading settings.
 */
using UnityEngine;
using UnityStandardAssets.CinematicEffects;

public class MenuCameraEffects : CameraEffects
{
	public override void Start()
	{
		var lut = Resources.Load<Texture>("LUT/Menu");

		var colorGrading = GetComponent<TonemappingColorGrading>();
		var oldLut = colorGrading.lut;
		oldLut.enabled = true;
		oldLut.contribution = 1f;
		oldLut.texture = lut;
		colorGrading.lut = oldLut;

		base.Start();
	}
}
