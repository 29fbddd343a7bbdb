/// <summary>
/// Gives an item's season as start and end day and month values. No year is part of the contract.
/// </summary>
public interface ISeasonalItemDefinition
{
    int SeasonStartDay { get; }
    int SeasonStartMonth { get; }
    int SeasonEndDay { get; }
    int SeasonEndMonth { get; }
}
