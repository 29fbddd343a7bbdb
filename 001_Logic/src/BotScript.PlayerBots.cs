/// <summary>
/// Declares two empty subclasses of BotScript that add no members.
/// </summary>
public class PlayerBot : BotScript {}
public class PlayerBotScript : BotScript {}
