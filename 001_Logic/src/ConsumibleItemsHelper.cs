/// <summary>
/// Maps each consumable item type to the model path held on LevelScript; Medkit shares its case
/// with default, so any value without its own case also gets the medkit model.
/// </summary>
public static class ConsumibleItemsHelper
{
    public static string GetConsumibleItemModelPath(ConsumibleItems itemType)
    {
        switch (itemType)
        {
            case ConsumibleItems.Medkit:
            default:
                return LevelScript.MedkitModelPath;

            case ConsumibleItems.Bait:
                return LevelScript.BaitModelPath;

            case ConsumibleItems.Incense:
                return LevelScript.IncenseModelPath;

            case ConsumibleItems.Flashbang:
                return LevelScript.FlashbangModelPath;

            case ConsumibleItems.EnergyBar:
                return LevelScript.EnergyBarModelPath;

            case ConsumibleItems.Painkillers:
                return LevelScript.PainkillersModelPath;

            case ConsumibleItems.Transmitter:
                return LevelScript.TransmitterModelPath;
        }
    }
}
