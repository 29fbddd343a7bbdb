/*
 * Turns a survivor's events and ongoing state into gamepad vibration. Start subscribes handlers
 * that each call VibrateFor with a fixed pulse, with the strongest pulse for a scare, a capture,
 * going crazy and death. UpdateVibration overrides the base method and adds repeating patterns
 * chosen by the current state.
 */
using UnityEngine;

class SurvivorVibration : CharacterVibration
{
    private SurvivorController controller;

    private void Start()
    {
        controller = GetComponent<SurvivorController>();

        controller.Data.Stamina.OnEmpty += Stamina_OnEmpty;
        controller.Data.OnScare += Data_OnScare;
        controller.Data.OnCaught += Data_OnCaught;
        controller.Data.OnDie += Data_OnDie;
        controller.Data.OnShout += Data_OnShout;
        controller.Data.OnFlashlightSwitch += Data_OnFlashlightSwitch;
        controller.OnUseCompass += controller_OnUseCompass;
        controller.OnInteract += OnInteract;
        controller.OnDropLightstick += controller_OnDropLightstick;
        // Using a flashbang reuses the lightstick pulse.
        controller.Data.OnUseFlashbang += controller_OnDropLightstick;
        controller.Data.OnCrazy += Data_OnCrazy;
    }

    void Data_OnFlashlightSwitch(bool obj)
    {
        VibrateFor(0.4F, 0.4F, 0.15F);
    }

    void controller_OnUseCompass()
    {
        VibrateFor(0.4F, 0.4F, 0.15F);
    }

    void Data_OnShout(bool isGhost, bool penalty)
    {
        VibrateFor(0.5F, 0.5F, 0.5F);
    }

    void controller_OnDropLightstick()
    {
        VibrateFor(0.8F, 0.8F, 0.2F);
    }

    void Data_OnScare(bool shout)
    {
        VibrateFor(1, 1, 1);
    }

    void Stamina_OnEmpty(float value)
    {
        VibrateFor(1F, 1F, 0.5F);
    }

    void Data_OnCrazy() {
        VibrateFor(1, 1, 1);
    }

    void Data_OnCaught() {
        VibrateFor(1, 1, 1);
    }

    void Data_OnDie() {
        VibrateFor(1, 1, 1);
    }

    void OnInteract() {
        VibrateFor(0.4F, 0.4F, 0.15F);
    }

    protected override void UpdateVibration()
    {
        switch (controller.Data.State)
        {
            case SurvivorData.SurvivorStates.Crazy:
            case SurvivorData.SurvivorStates.Caught:
                // Counts time in tenths of a second, so remainders 0 and 3 pulse during 0.0–0.1 s
                // and 0.3–0.4 s of each second; Time.time 12.34 gives 123 with remainder 3, so it
                // vibrates.
                int tC = Mathf.FloorToInt(Time.time * 10F);
                int mC = tC % 10;
                if (mC == 0 || mC == 3)
                {
                    Lorrevia.Input.Gamepad.VibrateFor(Lorrevia.Input.InputManager.PlayerIndices, 0.5F, 0.2F, 0.05F);
                }
                break;
            case SurvivorData.SurvivorStates.Standard:
                if (controller.Data.IsRunning)
                {
                    // Counts fifths of a second, and one bucket in four pulses, which gives a 0.2
                    // s window every 0.8 s while running.
                    int tR = Mathf.FloorToInt(Time.time * 5F);
                    if ((tR % 4) == 0)
                    {
                        Lorrevia.Input.Gamepad.VibrateFor(Lorrevia.Input.InputManager.PlayerIndices, 0.4F, 0.4F, 0.05F);
                    }
                }
                else
                {
                    float tiredness = 1F - controller.Data.Sanity.Progress;
                    // InverseLerp clamps to the range 0 to 1. A MaxValue of 400 gives 0.2 and a
                    // slenderness of 0.8, above 0.5, so the two-beat pulse adds 0.3; a MaxValue of
                    // 1000 or more gives 0 and no beat.
                    float slenderness = 1F - Mathf.InverseLerp(250F, 1000F, controller.Data.Sanity.MaxValue);

                    float mt = 0F;

                    if (slenderness > 0.5f)
                    {
                        int t = Mathf.FloorToInt(Time.time * 10F);
                        int m = t % 10;

                        if (m == 0 || m == 3)
                        {
                            mt = 0.3F;
                        }
                    }

                    // A Sanity Progress of 0.5 adds 0.15, giving 0.45 on a beat and 0.15 between
                    // beats, while full sanity off a beat gives 0 and no call.
                    mt += tiredness * 0.3F;

                    if (mt > 0F)
                    {
                        Lorrevia.Input.Gamepad.VibrateFor(Lorrevia.Input.InputManager.PlayerIndices, mt, mt, 0.05F);
                    }
                }
                break;
            case SurvivorData.SurvivorStates.Ghost_DisablingTotem:
                Lorrevia.Input.Gamepad.VibrateFor(Lorrevia.Input.InputManager.PlayerIndices, 0.3F, 0.3F, 0.05F);
                break;
        }
    }
}
