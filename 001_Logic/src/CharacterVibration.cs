/*
 * Keeps a list of timed gamepad rumble requests that subclasses add through VibrateFor. During
 * unpaused play, Update sends the strongest listed request to the gamepad each frame. When no
 * request is listed, control passes to the subclass's UpdateVibration for its own rumble. Nothing
 * is queued or played unless gamepad input and vibration are both enabled.
 */
using System.Collections.Generic;
using UnityEngine;

internal abstract class CharacterVibration : MonoBehaviour
{
    readonly List<VibrationData> activeVibrations = new List<VibrationData>(4);

    /// <summary>
    /// Requests are only stored here; Update picks which one plays.
    /// </summary>
    protected void VibrateFor(float leftMotor, float rightMotor, float duration)
    {
        if (!GameInit.Instance.GamepadInput) return;
        if (!Lorrevia.Input.Gamepad.VibrationEnabled) return;

        activeVibrations.Add(new VibrationData(leftMotor, rightMotor, duration));
    }

    void Update()
    {
        if (!GameInit.Instance.GamepadInput) return;
        if (!Lorrevia.Input.Gamepad.VibrationEnabled) return;
        if (!BaseStageScript.HasInstance || 
            StageScript.Instance.State != StageScript.StageState.Playing ||
            StageScript.Instance.IsPaused) return;

        // Strength is the sum of both motors: (0.3, 0.5) scores 0.8 and beats (0.6, 0.1) at 0.7,
        // and on a tie the earlier entry is kept.
        VibrationData? greatestVibration = null;
        float greatestVibrationStrength = 0.0f;

        for (int i = 0; i < activeVibrations.Count; ++i)
        {
            var v = activeVibrations[i];

            if (Time.time > v.EndTime)
            {
                // Decrementing i makes the next pass revisit this slot, which now holds the
                // element that shifted down, so none is skipped.
                activeVibrations.RemoveAt(i--);
            }

            var vibrationStrength = v.LeftMotor + v.RightMotor;
            if (greatestVibrationStrength < vibrationStrength)
            {
                greatestVibration = v;
                greatestVibrationStrength = vibrationStrength;
            }
        }

        if (greatestVibration.HasValue)
        {
            // Re-sent every frame with a 0.1 s duration for as long as any request is listed.
            Lorrevia.Input.Gamepad.VibrateFor(
                Lorrevia.Input.InputManager.PlayerIndices,
                greatestVibration.Value.LeftMotor,
                greatestVibration.Value.RightMotor, 0.1f);
        }
        else
        {
            UpdateVibration();
        }
    }

    protected abstract void UpdateVibration();

    struct VibrationData
    {
        public float LeftMotor;
        public float RightMotor;
        public float EndTime;

        public VibrationData(float leftMotor, float rightMotor, float duration)
        {
            LeftMotor = leftMotor;
            RightMotor = rightMotor;
            // Stores an absolute end time, so expiry is a direct compare with Time.time.
            EndTime = Time.time + duration;
        }
    }
}
