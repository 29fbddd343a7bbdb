/// <summary>
/// Classifies a GameModes value on two axes, cooperative play and classic versus standard rules.
/// ClassicCoop counts as coop and classic, Coop counts as coop and standard, and unlisted modes
/// fail all three tests.
/// </summary>
public static class GameModesHelper {
	public static bool IsCoop(this GameModes mode) {
		switch(mode) {
		case GameModes.ClassicCoop:
		case GameModes.Coop:
			return true;
		default:
			return false;
		}
	}
	
	public static bool IsStandard(this GameModes mode) {
		switch(mode) {
		case GameModes.Coop:
		case GameModes.Standard:
			return true;
		default:
			return false;
		}
    }
	
	public static bool IsClassic(this GameModes mode) {
		switch(mode) {
		case GameModes.ClassicCoop:
		case GameModes.Classic:
			return true;
		default:
			return false;
		}
    }
}
