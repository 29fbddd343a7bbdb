/*
 * Base for clothing items that belong to a character through CharacterId, with the team supplied
 * by each subclass. Like CharacterDefinition, it exposes seasonal dates through
 * ISeasonalItemDefinition.
 */
using System;

public abstract class ClothingDefinition : ItemDefinition, ISeasonalItemDefinition
{
    public String CharacterId;
    public String OverrideLocalizationId;

    public abstract Teams Team { get; }

    public Boolean IsSeasonal;

    public Int32 SeasonStartDay;

    public Int32 SeasonStartMonth;

    public Int32 SeasonEndDay;

    public Int32 SeasonEndMonth;

    public override String Name
    {
        get
        {
            // The localization key is the asset's name plus "Name" unless OverrideLocalizationId
            // is set. An asset named Coat with no override yields "CoatName".
            if (String.IsNullOrEmpty(OverrideLocalizationId))
                return base.name + "Name";
            return OverrideLocalizationId + "Name";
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
