/*
 * Pressing F10 creates a temporary object with a MegaGrab set up for a 1920×1080 TGA capture at 2×
 * upscale with 4 AA samples, saves it to the working directory, and destroys the object 0.1 s
 * later.
 */
using UnityEngine;

class ShowcaseScript : MonoBehaviour {

	void Update() {
		if(Input.GetKeyDown(KeyCode.F10)) {

			GameObject NewObject = new GameObject();
			MegaGrab NewMegaGrab = NewObject.AddComponent<MegaGrab>();
			NewMegaGrab.SrcCamera = Camera.main;
			NewMegaGrab.SaveName = "Capture";
			NewMegaGrab.ResUpscale = 2;
			NewMegaGrab.AASamples = 4;
			NewMegaGrab.Quality = 1f;
			NewMegaGrab.Path = System.Environment.CurrentDirectory;
			NewMegaGrab.OutputFormat = IMGFormat.Tga;
			NewMegaGrab.GrabWidthWillBe = 1920;
			NewMegaGrab.GrabHeightWillBe = 1080;
			NewMegaGrab.GrabKey = KeyCode.None;
			NewMegaGrab.DoScreenGrab();

			Debug.Log("Done Screenshot");
			Destroy(NewObject, 0.1f);
		}
	}

}
