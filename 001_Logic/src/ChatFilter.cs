/*
 * Connects the game's network chat log to the MilkUIChat panel. Start posts the chat entries
 * already held by the network logic, then subscribes so each new entry is mapped to a display
 * category and posted. OnDestroy removes that subscription, testing the same stored persistent
 * data. FilterText, the MilkUIChatFilter member, colours the name before the first colon according
 * to the category, colours system lines, blanks contextual commands, and sends chat input to the
 * network logic. Static helpers build localized quick-chat and contextual phrases from category,
 * subtype and index values.
 */
using System;
using UnityEngine;
using Lorrevia.GameUtils.Mode;
using Logic.Mode;

public class ChatFilter : MonoBehaviour, MilkUIChat.MilkUIChatFilter
{
	/// <summary>
	/// Assigned only in Start, and only when a network manager exists. OnDestroy relies on it to
	/// unsubscribe, so it stays null if Start never ran.
	/// </summary>
	private WhiteNoisePersistentGameData persistentGameData;

	private void Awake()
	{
		if (MilkNetworkManager.singleton == null) // if we're not online, there's no point in this object being active
		{
			gameObject.SetActive(false);
		}
	}

	private void Start()
	{
		// Fix an issue with UILabel's effect distance, which is fully mirrored this way
		UILabel[] labels = GetComponentsInChildren<UILabel>();
		foreach (UILabel label in labels)
		{
			Vector2 distance = label.effectDistance;
			// Only the x offset changes sign. For example, an effectDistance of (2, -2) on a label
			// at world x = -5 becomes (-2, -2), and at x = 5 it stays (2, -2).
			if (label.transform.position.x < 0)
			{
				distance.x = -Mathf.Abs(distance.x);
			}
			else
			{
				distance.x = Mathf.Abs(distance.x);
			}
			label.effectDistance = distance;
		}

		if (MilkNetworkManager.singleton != null)
        {
			persistentGameData = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
			// The same IsOnline test guards unsubscribing in OnDestroy, so the two steps match
			// only if IsOnline has not changed in between.
			if (persistentGameData != null && persistentGameData.IsOnline)
			{
				// Since this chat script is created only when the online lobby is being entered, we need to handle
				// pending chat messages that might have arrived while we were loading, as we couldn't post yet
				foreach (var entry in persistentGameData.NetworkLogic.ChatEntries)
				{
					// Stored entries are posted here before subscribing, so each one is shown once
					// by this loop, and later entries reach the handler through the event.
					NetworkLogic_OnChatEntryAdded(entry);
				}

				// Register for any future messages
				persistentGameData.NetworkLogic.OnChatEntryAdded += NetworkLogic_OnChatEntryAdded;
			}
		}
    }

	void NetworkLogic_OnChatEntryAdded(WhiteNoiseNetworkLogic.ChatEntry entry)
    {
		// Message types not listed here post nothing.
		switch (entry.msgType)
		{
			case WhiteNoiseNetworkLogic.ChatMsgTypes.Text:
			case WhiteNoiseNetworkLogic.ChatMsgTypes.QuickText:
				ChatMsgType type;
				// Local players are split by alive state only. A remote player outside the stage
				// gets the lobby category whatever their alive or monster flags; inside the stage,
				// monster wins over alive state. For example, a remote, in-stage, dead monster
				// gives PlayerRemoteMonster.
				if (entry.isLocal)
				{
					type = entry.isAlive ? ChatMsgType.PlayerLocalAlive : ChatMsgType.PlayerLocalDead;
				}
				else
				{
					if (!entry.isInStage)
					{
						type = ChatMsgType.PlayerRemoteLobby;
					}
					else
					{
						type = entry.isMonster ? ChatMsgType.PlayerRemoteMonster : (entry.isAlive ? ChatMsgType.PlayerRemoteMain_Alive : ChatMsgType.PlayerRemoteMain_Dead);
					}
				}
				// The "Gamertag: Text" shape is what tintUsername relies on, since it treats
				// everything before the first colon as the name.
				MilkUIChat.PostMessage(entry.Gamertag + ": " + entry.Text, (int)type);
				break;
			case WhiteNoiseNetworkLogic.ChatMsgTypes.Connected:
				MilkUIChat.PostMessage(string.Format(Localization.Get("Chat_PlayerJoinedLobby"), entry.Gamertag), (int)ChatMsgType.SystemLog);
				break;
			case WhiteNoiseNetworkLogic.ChatMsgTypes.Disconnected:
				MilkUIChat.PostMessage(string.Format(Localization.Get("Chat_PlayerLeftLobby"), entry.Gamertag), (int)ChatMsgType.SystemLog);
				break;
			case WhiteNoiseNetworkLogic.ChatMsgTypes.ChatLimitWarning:
				MilkUIChat.PostMessage(string.Format(Localization.Get("Chat_LimitReached"), entry.Gamertag), (int)ChatMsgType.SystemLog);
				break;
		}
	}

	private void OnDestroy()
	{
		if (persistentGameData != null && persistentGameData.IsOnline)
        {
			persistentGameData.NetworkLogic.OnChatEntryAdded -= NetworkLogic_OnChatEntryAdded;
		}
	}

	/// <summary>
	/// Wraps the text before the first colon in a [hex]...[-] colour tag, optionally inside
	/// [s]...[/s], and keeps the rest from the colon onward. For example, "Ann: hi" with "ff6600"
	/// gives "[ff6600]Ann[-]: hi", and with strike gives "[ff6600][s]Ann[/s][-]: hi". With no
	/// colon, IndexOf returns -1 and Substring throws ArgumentOutOfRangeException.
	/// </summary>
	private string tintUsername(string textLine, string hexCode, bool strike = false)
	{
		int index = textLine.IndexOf(':');
		string username = textLine.Substring(0, index);
		if (strike)
		{
			username = "[s]" + username + "[/s]";
		}
		textLine = '[' + hexCode + ']' + username + "[-]" + textLine.Substring(index);
		return textLine;
	}

	public static string GetQuickChatText(int category, int index, string characterId)
	{
		// The last Chatter phrase has a key per character, such as
		// "Emote_<Chatter>_3_<characterId>". Without a character it falls back to the
		// generic "_0" key.
		if(category == (int)QuickChatHud.QuickChatCategories.Chatter && index == 3)
        {
			if (!string.IsNullOrEmpty(characterId))
				return Localization.Get("Emote_" + ((int)QuickChatHud.QuickChatCategories.Chatter).ToString() + "_" + (3).ToString() + "_" + characterId);
			else
				return Localization.Get("Emote_" + ((int)QuickChatHud.QuickChatCategories.Chatter).ToString() + "_" + 0);
		}

		// Every other pair maps to "Emote_<category>_<index>"; category 2 with index 1 looks up
		// "Emote_2_1".
		return Localization.Get("Emote_" + category.ToString() + "_" + index.ToString());
	}

	/// <summary>
	/// CoverMe states and TapeNear return a finished phrase at once. The other types leave a key in
	/// innerText, which is localized and inserted into the "Emote_Auto" format. Unlisted CoverMe
	/// states and unhandled types return an empty string.
	/// </summary>
	public static string GetContextualChatText(ContextualTypes type, int subType, int index)
    {
		string innerText = string.Empty;

		switch (type)
		{
			case ContextualTypes.CoverMe:
				switch((SurvivorData.SurvivorStates)subType)
                {
					case SurvivorData.SurvivorStates.OpeningFinaleKey:
						return Localization.Get("Emote_CoverMe_Sigil");
					case SurvivorData.SurvivorStates.ChargingBattery:
						return string.Format(Localization.Get("Emote_CoverMe_Pick"), Localization.Get("Contextual_Battery"));
					case SurvivorData.SurvivorStates.PickingConsumible:
						// Here subType is read as the survivor state and index as the consumable
						// item.
						return string.Format(Localization.Get("Emote_CoverMe_Pick"), Localization.Get("Contextual_" + ((ConsumibleItems)index).ToString()));
					case SurvivorData.SurvivorStates.UsingConsumibleItem:
						return string.Format(Localization.Get("Emote_CoverMe_Use"), Localization.Get("Contextual_" + ((ConsumibleItems)index).ToString()));
					case SurvivorData.SurvivorStates.ReadingBook:
						return Localization.Get("Emote_CoverMe_Book");
					case SurvivorData.SurvivorStates.PerformingRitual:
						return Localization.Get("Emote_CoverMe_Ritual");
                }
				break;
			case ContextualTypes.TapeNear:
				return Localization.Get("Emote_TapeNear");
			case ContextualTypes.Special:
				// The key is built from the enum member name; an undefined value converts to its
				// number, giving a key such as "Contextual_7".
				innerText = "Contextual_" + ((Special.SpecialTypes)subType).ToString();
				break;
			case ContextualTypes.Goal:
				switch ((LandmarkGoalSpawns)subType)
				{
					case LandmarkGoalSpawns.Books:
						innerText = "Contextual_Book";
						break;
					case LandmarkGoalSpawns.BreakEgg:
						innerText = "Contextual_Prism";
						break;
					case LandmarkGoalSpawns.CombinationLock_Button:
						innerText = "Contextual_CaseButton";
						break;
					case LandmarkGoalSpawns.CombinationLock_Lock:
						innerText = "Contextual_Case";
						break;
					case LandmarkGoalSpawns.Ritual_Item:
						innerText = "Contextual_RitualItem";
						break;
					case LandmarkGoalSpawns.Ritual_Portal:
						innerText = "Contextual_RitualPentagram";
						break;
					default:
						// Other goal spawns use their enum name directly as the key suffix.
						innerText = "Contextual_" + ((LandmarkGoalSpawns)subType).ToString();
						break;
				}
				break;
			case ContextualTypes.Consumible:
				innerText = "Contextual_" + ((ConsumibleItems)subType).ToString();
				break;
			case ContextualTypes.Totem:
				innerText = "Contextual_Totem";
				break;
			case ContextualTypes.FinaleKey:
				innerText = "Contextual_Sigil";
				break;
			case ContextualTypes.Battery:
				innerText = "Contextual_Battery";
				break;
		}

		// Reached only through a break, and innerText is empty when no case supplied a key.
		if(!string.IsNullOrEmpty(innerText))
        {
			innerText = Localization.Get(innerText);
			return string.Format(Localization.Get("Emote_Auto"), innerText);
		}
		
		return string.Empty;
	}

	/// <summary>
	/// Returns the text to display. For the input signal it sends the raw text to the network logic
	/// and returns an empty string. Unknown types are returned unchanged.
	/// </summary>
	public string FilterText(string unfilteredText, int msgType)
	{
		switch (msgType)
		{
			case (int)MilkUIChat.INPUT_SIGNAL:
				WhiteNoisePersistentGameData persistentData;
				if(GameManager.TryGetPersistentData<WhiteNoisePersistentGameData>(out persistentData))
                {
					persistentData.NetworkLogic.SendChat(unfilteredText);
                }
				// Cleared even when no persistent data is found, in which case the typed text is
				// dropped without being sent.
				unfilteredText = string.Empty;
				break;
			case (int)ChatMsgType.PlayerLocalAlive:
				unfilteredText = tintUsername(unfilteredText, "ff6600");
				break;
			case (int)ChatMsgType.PlayerLocalDead:
				unfilteredText = tintUsername(unfilteredText, "ff6600", true);
				break;
			case (int)ChatMsgType.PlayerRemoteMain_Alive:
				unfilteredText = tintUsername(unfilteredText, "0066ff");
				break;
			case (int)ChatMsgType.PlayerRemoteMain_Dead:
				unfilteredText = tintUsername(unfilteredText, "0066ff", true);
				break;
			case (int)ChatMsgType.PlayerRemoteMonster:
				unfilteredText = tintUsername(unfilteredText, "ba00ff");
				break;
			case (int)ChatMsgType.PlayerRemoteLobby:
				unfilteredText = tintUsername(unfilteredText, "909090");
				break;
			case (int)ChatMsgType.SystemLog:
				// System lines colour the whole text, so they need no colon.
				unfilteredText = "[fffd7c]" + unfilteredText  + "[-]";
				break;
			case (int)ChatMsgType.SystemError:
				unfilteredText = "[ff4545]" + unfilteredText + "[-]";
				break;
			case (int)ChatMsgType.ContextualCommand:
				// Contextual commands produce no visible text.
				unfilteredText = string.Empty;
				break;
			default:
				break;
		}
		return unfilteredText;
	}
}
