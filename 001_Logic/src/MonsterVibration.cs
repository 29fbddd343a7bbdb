/*
 * Rumbles the monster player's gamepad. Start subscribes one-shot pulses to the MonsterController
 * on the same GameObject and to that controller's data: catch, teleport, flash and scream use the
 * strongest setting, and compass use a lighter, shorter one. UpdateVibration adds a brief
 * repeating pulse whose strength depends on the current monster state, so rumble lasts only as
 * long as the state does.
 */
using Lorrevia.Input;
using UnityEngine;

class MonsterVibration : CharacterVibration
{
    private MonsterController controller;

    private void Start()
    {
        controller = GetComponent<MonsterController>();
        controller.Data.OnFlashed += Data_OnFlashed;
        controller.Data.Power_OnScream += Data_OnScream;
        controller.Data.OnCatchSurvivor += Data_OnCatchSurvivor;
        controller.Data.OnTeleport += Data_OnTeleport;
        controller.OnUseCompass += controller_OnUseCompass;
    }

    private void Data_OnCatchSurvivor(SurvivorData obj, bool wasLosingEndurance, SurvivorData.SurvivorStates previousState)
    {
        // Catching uses the full 1.0 values with a last argument of 1.
        VibrateFor(1.0f,
                   1.0f,
                   1);
    }

    private void Data_OnTeleport(MonsterData.TeleportReason reason)
    {
        // Teleporting uses the same shape as a catch, at 0.6 strength.
        VibrateFor(0.6f,
                   0.6f,
                   1);
    }

    private void Data_OnFlashed(SurvivorData obj)
    {
        VibrateFor(1.0f,
                   1.0f,
                   1);
    }

    private void Data_OnScream()
    {
        VibrateFor(1.0f,
                   1.0f,
                   1);
    }

    private void controller_OnUseCompass()
    {
        // Compass use gets a light 0.4 pulse with a short 0.15 last argument.
        VibrateFor(0.4f,
                   0.4f, 0.15f);
    }

    private void OnInteract()
    {
        VibrateFor(0.4f,
            0.4f, 0.15f);
    }

    /// <summary>
    /// Each call issues a 0.05 pulse, so rumble stops soon after the state changes. Flashed gives
    /// 0.5, Catch or a dizzy Standard state gives 0.4, and Teleporting or PlacingTotem gives 0.3.
    /// Other states add nothing.
    /// </summary>
    protected override void UpdateVibration()
    {
        switch (controller.Data.State)
        {
            case MonsterData.MonsterStates.Teleporting:
            case MonsterData.MonsterStates.PlacingTotem:
                Gamepad.VibrateFor(InputManager.PlayerIndices,
                    0.3f,
                    0.3f,
                    0.05f);
                break;
            case MonsterData.MonsterStates.Catch:
                Gamepad.VibrateFor(InputManager.PlayerIndices,
                    0.4f,
                    0.4f,
                    0.05f);
                break;
            case MonsterData.MonsterStates.Flashed:
                Gamepad.VibrateFor(InputManager.PlayerIndices,
                    0.5f,
                    0.5f,
                    0.05f);
                break;
            case MonsterData.MonsterStates.Standard:
                if (controller.Data.IsDizzy)
                {
                    Gamepad.VibrateFor(InputManager.PlayerIndices,
                        0.4f,
                        0.4f,
                        0.05f);
                }
                break;
        }
    }
}
