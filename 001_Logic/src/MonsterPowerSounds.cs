/*
 * Asset holding one clip per monster power and per consumable use, plus lookups from enum values
 * to clips. Both GetAudio overloads return null for values with no case, so callers must handle a
 * missing clip. IsAudioPlayedForSurvivors decides which power sounds survivors also hear.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Monster Power Sounds")]
internal class MonsterPowerSounds : ScriptableObject {
    public static readonly string ResourcePath = "PowerSounds";

    public AudioClip LightsOut;
    public AudioClip Invisible;
    public AudioClip Decoy;
    public AudioClip SpeedBoost;
    public AudioClip Wisp;
    public AudioClip Assault;
    public AudioClip EMP;
    public AudioClip Scarecrow;
    public AudioClip Invulnerable;
    public AudioClip TapeJump;
    public AudioClip Scream;
    public AudioClip Mourn;
    public AudioClip Panic;
    public AudioClip SwitchPlaces;
    public AudioClip SabotageBattery;
    public AudioClip Innocence;
    public AudioClip PlaceTotem;
    public AudioClip Surge;
    public AudioClip Terror;
    public AudioClip Mandrake;

    public AudioClip UsePainkillers;
    public AudioClip UseMedkit;
    public AudioClip UseIncense;
    public AudioClip UseTransmitter;
    public AudioClip UseEnergyBar;

    /// <summary>
    /// Maps each of the five consumable kinds to its use sound; any other value gives null.
    /// </summary>
    public AudioClip GetAudio(ConsumibleItems type) {
        switch (type) {
            case ConsumibleItems.EnergyBar: return UseEnergyBar;
            case ConsumibleItems.Incense: return UseIncense;
            case ConsumibleItems.Medkit: return UseMedkit;
            case ConsumibleItems.Painkillers: return UsePainkillers;
            case ConsumibleItems.Transmitter: return UseTransmitter;
            default: return null;
        }
    }

    /// <summary>
    /// Any power without a case, including an enum value added later, yields null until a case is
    /// added here.
    /// </summary>
    public AudioClip GetAudio(MonsterPowers power) {
        switch (power) {
            case MonsterPowers.Invulnerable: return Invulnerable;
            case MonsterPowers.LightsOut: return LightsOut;
            case MonsterPowers.Decoy: return Decoy;
            case MonsterPowers.SpeedBoost: return SpeedBoost;
            case MonsterPowers.Wisp: return Wisp;
            case MonsterPowers.Assault: return Assault;
            case MonsterPowers.EMP: return EMP;
            case MonsterPowers.Mandrake: return Mandrake;
            case MonsterPowers.Scarecrow: return Scarecrow;
            case MonsterPowers.Invisible: return Invisible;
            case MonsterPowers.TapeJump: return TapeJump;
            case MonsterPowers.Scream: return Scream;
            case MonsterPowers.Mourn:  return Mourn;
            case MonsterPowers.Panic: return Panic;
            case MonsterPowers.SabotageBattery: return SabotageBattery;
            case MonsterPowers.Innocence: return Innocence;
            // TotemJump has no clip field of its own and reuses the TapeJump clip.
            case MonsterPowers.TotemJump: return TapeJump;
            case MonsterPowers.PlaceTotem: return PlaceTotem;
            case MonsterPowers.Surge: return Surge;
            case MonsterPowers.Terror: return Terror;
            default: return null;
        }
    }

    /// <summary>
    /// True for eight powers: Wisp, Terror, Invulnerable, Panic, Innocence, Surge, LightsOut and
    /// Scream. Every other power returns false, even ones that have a clip.
    /// </summary>
    public bool IsAudioPlayedForSurvivors(MonsterPowers power) {
        switch(power) {
            case MonsterPowers.Wisp:
            case MonsterPowers.Terror:
            case MonsterPowers.Invulnerable:
            case MonsterPowers.Panic:
            case MonsterPowers.Innocence:
            case MonsterPowers.Surge:
            case MonsterPowers.LightsOut:
            case MonsterPowers.Scream:
                return true;
            default:
                return false;
        }
    }
}
