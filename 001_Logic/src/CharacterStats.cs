/*
 * Serializable rating table. statValues has one CharacterStatValues entry per category, sized by
 * the Count member, so a category added before Count grows the array.
 */
using System;

[Serializable]
public class CharacterStats
{
    public enum CharacterStatCategories
    {
        Speed = 0,
        Stealth = 1,
        Bravery = 2,
        Stamina = 3,
        Flashlight = 4,
        Vitality = 5,
        Presence = 6,
        Count
    }

    public enum CharacterStatValues
    {
        Poor = 0,
        Bad = 1,
        Medium = 2,
        Good = 3,
        Excellent = 4
    }

    public CharacterStatValues[] statValues = new CharacterStatValues[(Int32)CharacterStatCategories.Count];
}
