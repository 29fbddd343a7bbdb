/*
 * Holds the character, clothing and color ids one player chose, all set together through the
 * constructor.
 */
using System;

public class CharacterSelection
{
    public String CharacterId;
    public String CharacterClothingId;
    public String CharacterColorId;

    public CharacterSelection(String characterId, String clothingId, String colorId)
    {
        CharacterId = characterId;
        CharacterClothingId = clothingId;
        CharacterColorId = colorId;
    }
}
