/*
 * Adjusts a light under a survivor in response to that survivor's data events. The range is
 * rescaled from the range found at Start by a stealth multiplier on start, capture, release,
 * flashlight switch and a return to the Standard state. The requested intensity is MinIntensity
 * while the flashlight is available and on, MaxIntensity otherwise, and CaughtIntensity while
 * caught. The intensity jumps straight to MaxIntensity when an action such as reading a book,
 * picking an item or dying happens with the flashlight on.
 */
using UnityEngine;

class SurvivorLightScript : DimLightScript
{
    private SurvivorController survivor;
    public float CaughtIntensity;

    private float baseRange;

    public float MinIntensity = 0.3F;
    public float MaxIntensity = 0.6F;

    protected override void Awake()
    {
        base.Awake();

        survivor = GetComponentInParent<SurvivorController>();

        light.intensity = MinIntensity;
    }

    private void Start()
    {
        survivor.Data.OnFlashlightSwitch += Data_OnFlashlightSwitch;
        survivor.Data.OnCaught += Data_OnCaught;
        survivor.Data.OnReleased += Data_OnReleased;
        survivor.Data.OnStartChargingBattery += Data_OnStartChargingBattery;
        survivor.Data.OnStartOpeningFinaleKey += Data_OnStartOpeningFinaleKey;
        survivor.Data.OnStartPickingConsumible += Data_OnStartPickingConsumible;
        survivor.Data.OnStartReadingBook += Data_OnStartReadingBook;
        survivor.Data.OnStartPerformingRitual += Data_OnStartPerformingRitual;
        survivor.Data.OnDie += Data_OnDie;
        survivor.Data.OnStartUsingConsumibleItem += Data_OnStartUsingConsumibleItem;
        survivor.Data.OnStateChanged += Data_OnStateChanged;

        // The range is captured once, so updateRange scales the original range instead of
        // compounding: a base of 10 with multiplier 0.5 gives 5 on every call, not 5 and then 2.5.
        baseRange = light.range;
        updateRange();
    }

    void Data_OnDie()
    {
        EnableLight();
    }

    void OnDestroy()
    {
        if (survivor != null)
        {
            survivor.Data.OnStateChanged -= Data_OnStateChanged;
        }
    }

    void Data_OnStateChanged(SurvivorData.SurvivorStates obj)
    {
        if (obj == SurvivorData.SurvivorStates.Standard)
        {
            updateRange();
            UpdateLightIntensity(survivor.Data.IsFlashlightAvailable && survivor.Data.FlashlightOn ? MinIntensity : MaxIntensity);
        }
    }

    void Data_OnStartUsingConsumibleItem(ConsumibleItems obj)
    {
        EnableLight();
    }

    void Data_OnStartReadingBook(BookInstance obj)
    {
        EnableLight();
    }

    void Data_OnStartPerformingRitual(RitualPentagramInstance obj)
    {
        EnableLight();
    }

    void Data_OnStartPickingConsumible(PickableConsumible obj)
    {
        EnableLight();
    }

    void Data_OnStartOpeningFinaleKey(FinaleKeyInstance obj)
    {
        // Unlike the other action handlers, this one leaves the light alone for a survivor who is
        // not alive.
        if (!survivor.Data.IsAlive)
            return;
        EnableLight();
    }

    void Data_OnStartChargingBattery(PickableBattery obj)
    {
        EnableLight();
    }

    void EnableLight()
    {
        // Sets both the target and the current intensity, so the change shows at once, and does
        // nothing while the flashlight is off.
        if (survivor.Data.FlashlightOn)
        {
            targetIntensity = MaxIntensity;
            light.intensity = targetIntensity;
        }
    }

    private void updateRange()
    {
        light.range = baseRange * GameGlobals.Survivor_AliveLightRangeMultiplier(survivor.Data.Stealth);
    }

    void Data_OnReleased()
    {
        updateRange();
        UpdateLightIntensity(survivor.Data.IsFlashlightAvailable && survivor.Data.FlashlightOn ? MinIntensity : MaxIntensity);
    }

    void Data_OnCaught()
    {
        updateRange();
        UpdateLightIntensity(CaughtIntensity);
    }

    void Data_OnFlashlightSwitch(bool value)
    {
        updateRange();
        UpdateLightIntensity(value ? MinIntensity : MaxIntensity);
    }
}
