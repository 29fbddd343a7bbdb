/*
 * Describes a playable character as an item definition. The team is fixed by the subclass
 * constructor, and the character has a height-based uniform scale. It also carries seasonal
 * availability dates, which it passes to ISeasonalItemDefinition through explicit interface
 * implementations.
 */
using System;
using UnityEngine;

public abstract class CharacterDefinition : ItemDefinition, ISeasonalItemDefinition
{
    private Teams characterType;
    public bool IsClassic;

    [Range(1.5f, 2.2f)]
    public float Height = BASE_HEIGHT;

    [Range(1.4f, 2.0f)]
    public float BaseCameraHeight = 1.6f;
    public bool FixRightHandRotation;

    public const float BASE_HEIGHT = 1.75f;
    public const float RANDOM_MONSTER_HEIGHT = 2f;

    public bool IsSeasonal;

    public int SeasonStartDay;

    public int SeasonStartMonth;

    public int SeasonEndDay;

    public int SeasonEndMonth;

    protected CharacterDefinition(Teams characterType)
        : base()
    {
        this.characterType = characterType;
    }

    public Teams CharacterType
    {
        get { return characterType; }
    }

    public bool IsMonster
    {
        get { return characterType == Teams.Monster; }
    }

    public Vector3 Scale
    {
        get
        {
            // The scale is the height divided by BASE_HEIGHT. A Height of 2.1 gives 2.1 / 1.75 =
            // 1.2 on all three axes, and the default Height gives exactly 1.
            Single scaleFactor = Height / BASE_HEIGHT;
            return new Vector3(scaleFactor, scaleFactor, scaleFactor);
        }
    }

    int ISeasonalItemDefinition.SeasonStartDay
    {
        get { return SeasonStartDay; }
    }
    int ISeasonalItemDefinition.SeasonStartMonth
    {
        get { return SeasonStartMonth; }
    }
    int ISeasonalItemDefinition.SeasonEndDay
    {
        get { return SeasonEndDay; }
    }
    int ISeasonalItemDefinition.SeasonEndMonth
    {
        get { return SeasonEndMonth; }
    }
}
