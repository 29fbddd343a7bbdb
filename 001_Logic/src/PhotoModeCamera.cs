/*
 * Runs a free-fly photo mode on the local character's camera. Start turns off highlighting,
 * switches lights to soft shadows and keeps survivors' bodies visible up close. It then starts a
 * coroutine that disables the FPS camera and depth-of-field component and runs once per frame.
 * Each frame it moves this object from movement and mouse input and copies its pose onto the
 * camera. Keys tune the attached Light, the field of view, the depth-of-field focus and survivor
 * sanity, all on unscaled time while game time is nearly frozen. Destroy stops the loop and
 * restores the camera controls, sanity loss and time scale.
 */
using HighlightingSystem;
using UnityEngine;
using UnityStandardAssets.CinematicEffects;

class PhotoModeCamera : MonoBehaviour
{
    /// <summary>
    /// Each Awake overwrites this with the newest instance, and OnDestroy clears it.
    /// </summary>
    public static PhotoModeCamera instance = null;

    GameObject _camera;
    Light _light;

    public bool StopTime = true;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        instance = null;
    }

    public void Start()
    {
        _camera = StageScript.Instance.LocalCharacterMovement.Camera.gameObject;
        var blitter = _camera.GetComponent<HighlightingBlitter>();
        if (blitter != null)
            blitter.enabled = false;

        var renderer = _camera.GetComponentInChildren<HighlightingRenderer>();
        if (renderer != null)
            renderer.enabled = false;

        _camera.GetComponent<CameraEffects>().PhotoMode = true;
        // The Light on this object is the one the keypad keys adjust.
        _light = this.GetComponent<Light>();
        var lights = FindObjectsOfType<Light>();
        foreach (var l in lights)
        {
            // This changes every Light in the scene, including this one.
            l.shadows = LightShadows.Soft;
        }

        foreach (var survivor in StageScript.Instance.Survivors)
        {
            survivor.Flashlight.setLightCone(true);
            // Disabling TransparentWhenClose keeps survivor bodies opaque when the free camera
            // gets near them.
            var trans = survivor.Body.BodyInstance.GetComponent<TransparentWhenClose>();
            if (trans != null) trans.enabled = false;
        }

        StartCoroutine(UpdateCoroutine());
    }

    /// <summary>
    /// Coroutines stop before the time scale resets to 1, so the loop cannot push it back to 0.0001
    /// afterwards.
    /// </summary>
    public void Destroy()
    {
        StageScript.Instance.LocalCharacter.Body.SetLocalRenderersAlpha(0.0f);
        if (StageScript.Instance.LocalCharacter.IsSurvivor)
            (StageScript.Instance.LocalCharacter.Data as SurvivorData).DisableSanityLoss = false;
        StageScript.Instance.LocalCharacterMovement.FPSCamera.enabled = true;
        StageScript.Instance.LocalCharacterMovement.Camera.GetComponent<CameraDepthOfField>().enabled = true;
        StopAllCoroutines();
        Time.timeScale = 1.0f;
        Destroy(this.gameObject);
    }

    private System.Collections.IEnumerator UpdateCoroutine()
    {
        StageScript.Instance.LocalCharacterMovement.Camera.GetComponent<CameraDepthOfField>().enabled = false;
        // One final FPSCamera update runs before it is disabled, so the camera pose copied below
        // is current.
        StageScript.Instance.LocalCharacterMovement.FPSCamera.Update();
        StageScript.Instance.LocalCharacterMovement.FPSCamera.enabled = false;

        StageScript.Instance.LocalCharacter.Body.CheckStart();
        // The local character's own body is made visible for the shot.
        StageScript.Instance.LocalCharacter.Body.SetLocalRenderersAlpha(1.0f);
        this.transform.position = _camera.transform.position;
        this.transform.rotation = _camera.transform.rotation;
        while (true)
        {
            var movement = StageScript.Instance.LocalCharacterMovement.Input.Movement;
            var aim = StageScript.Instance.LocalCharacterMovement.Input.Aim;
            // Raw mouse deltas are added on top of the input system's aim.
            aim.x += Input.GetAxisRaw("Mouse X");
            aim.y += Input.GetAxisRaw("Mouse Y");
            // Time nearly stops, and all motion here uses unscaledDeltaTime so the camera still
            // moves freely.
            Time.timeScale = this.StopTime ? 0.0001f : 1.0f;
            var speed = 2.3f;
            // The base speed is 2.3 units per second, and Left Shift raises it to 8.
            if (Input.GetKey(KeyCode.LeftShift)) speed = 8.0f;

            this.transform.position += this.transform.forward * speed * movement.y * Time.unscaledDeltaTime;
            this.transform.position += this.transform.right * speed * movement.x * Time.unscaledDeltaTime;

            Vector3 euler = this.transform.eulerAngles;
            // Holding the middle mouse button pans along the camera's up axis instead of rotating.
            // This step is not scaled by time: an aim.y of 1 at speed 2.3 moves 0.46 units.
            if (Input.GetKey(KeyCode.Mouse2))
            {
                this.transform.position -= this.transform.up * aim.y * speed * 0.2f;
            }
            else
            {
                euler.y += aim.x;
                // Pitch is subtracted so that moving the mouse up tilts the view up.
                euler.x -= aim.y;
            }

            // Light
            if (Input.GetKey(KeyCode.KeypadPlus)) _light.intensity += 0.25f * Time.unscaledDeltaTime;
            if (Input.GetKey(KeyCode.KeypadMinus)) _light.intensity = System.Math.Max(0, _light.intensity - 0.25f * Time.unscaledDeltaTime);
            if (Input.GetKey(KeyCode.Keypad9)) _light.range += 2.5f * Time.unscaledDeltaTime;
            if (Input.GetKey(KeyCode.Keypad3)) _light.range = System.Math.Max(0, _light.range - 2.5f * Time.unscaledDeltaTime);
            float h, s, v;
            // The colour goes through HSV so hue and saturation can be nudged; decreases are
            // floored at 0.
            Color.RGBToHSV(_light.color, out h, out s, out v);
            if (Input.GetKey(KeyCode.Keypad7)) s += 0.25f * Time.unscaledDeltaTime;
            if (Input.GetKey(KeyCode.Keypad1)) s = System.Math.Max(0, s - 0.25f * Time.unscaledDeltaTime);
            if (Input.GetKey(KeyCode.Keypad2)) h += 0.25f * Time.unscaledDeltaTime;
            if (Input.GetKey(KeyCode.Keypad8)) h = System.Math.Max(0, h - 0.25f * Time.unscaledDeltaTime);
            _light.color = Color.HSVToRGB(h, s, v);

            // FOV & DOF
            if (Input.GetKey(KeyCode.Home)) _camera.GetComponent<Camera>().fieldOfView += 5.0f * Time.unscaledDeltaTime;
            if (Input.GetKey(KeyCode.End)) _camera.GetComponent<Camera>().fieldOfView = System.Math.Max(0, _camera.GetComponent<Camera>().fieldOfView - 5.0f * Time.unscaledDeltaTime);
            var dof = _camera.GetComponent<DepthOfField>();
            // The edits go to a local copy of the focus settings and take effect only when
            // assigned back to dof.focus below.
            var focusSettings = dof.focus;
            if (Input.GetKey(KeyCode.KeypadDivide)) focusSettings.focusPlane = System.Math.Max(0, focusSettings.focusPlane - 2.5f * Time.unscaledDeltaTime);
            if (Input.GetKey(KeyCode.KeypadMultiply)) focusSettings.focusPlane += 2.5f * Time.unscaledDeltaTime;
            if (Input.GetKey(KeyCode.PageDown)) { focusSettings.nearBlurRadius = System.Math.Max(0, focusSettings.nearBlurRadius - 7.5f * Time.unscaledDeltaTime); focusSettings.farBlurRadius = System.Math.Max(0, focusSettings.farBlurRadius - 7.5f * Time.unscaledDeltaTime); }
            if (Input.GetKey(KeyCode.PageUp)) { focusSettings.farBlurRadius += 7.5f * Time.unscaledDeltaTime; focusSettings.nearBlurRadius += 7.5f * Time.unscaledDeltaTime; }
            if (Input.GetKeyDown(KeyCode.V)) dof.settings.visualizeFocus = !dof.settings.visualizeFocus;
            if (Input.GetKey(KeyCode.Insert)) focusSettings.range += 2.5f * Time.unscaledDeltaTime;
            if (Input.GetKey(KeyCode.Delete)) focusSettings.range = System.Math.Max(0, focusSettings.range - 2.5f * Time.unscaledDeltaTime);

            // Sanity
            if (StageScript.Instance.LocalCharacter.IsSurvivor && Input.GetKey(KeyCode.Alpha9)) { SurvivorData survivorData = StageScript.Instance.LocalCharacter.Data as SurvivorData; survivorData.Sanity.Progress = System.Math.Max(0.1f, survivorData.Sanity.Progress - 0.5f * Time.unscaledDeltaTime); }
            if (StageScript.Instance.LocalCharacter.IsSurvivor && Input.GetKey(KeyCode.Alpha0)) { (StageScript.Instance.LocalCharacter.Data as SurvivorData).Sanity.Progress += 0.5f * Time.unscaledDeltaTime; }
            // Regeneration and loss are blocked every frame so sanity stays where the keys set it.
            // Destroy clears DisableSanityLoss.
            if (StageScript.Instance.LocalCharacter.IsSurvivor)
            {
                (StageScript.Instance.LocalCharacter.Data as SurvivorData).DisableSanityRegeneration(1.0f);
                (StageScript.Instance.LocalCharacter.Data as SurvivorData).DisableSanityLoss = true;
            }

            dof.focus = focusSettings;

            this.transform.rotation = Quaternion.Euler(euler);

            // The real camera follows this transform.
            _camera.transform.position = this.transform.position;
            _camera.transform.rotation = this.transform.rotation;

            var ps = this.GetComponentsInChildren<ParticleSystem>();
            foreach (var p in ps)
            {
                // Child particle systems are stepped by hand on unscaled time, without restarting,
                // so they keep animating while the time scale is near zero.
                p.Simulate(Time.unscaledDeltaTime, true, false, false);
            }
            yield return null;
        }
    }
}
