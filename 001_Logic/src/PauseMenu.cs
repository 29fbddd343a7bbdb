/*
 * Runs the pause menu panel. Resume resumes the stage and pops the menu, and Exit asks before
 * leaving the game. While the menu exists, it listens for player disconnects and rebuilds button
 * navigation one frame after each.
 */
using UnityEngine;
using UnityEngine.Networking.Match;
using Lorrevia.Utils;
using Lorrevia.Game;

public class PauseMenu : MonoBehaviour
{
	void Start()
	{
		if (MilkNetworkManager.singleton != null)
		{
			// Unsubscribed in OnDestroy, so the network manager keeps no handler for a destroyed
			// menu.
			MilkNetworkManager.singleton.OnPlayerDisconnected += PlayerDisconnectedEvent;
		}
	}

	void OnDestroy()
	{
		if (MilkNetworkManager.singleton != null)
		{
			MilkNetworkManager.singleton.OnPlayerDisconnected -= PlayerDisconnectedEvent;
		}
	}

	void PlayerDisconnectedEvent(MilkNetworkPlayerBehaviour obj)
	{
		this.StartCoroutine(Coroutines.DelayOneFrame(() =>
		{
			this.GetComponent<MilkUIAutoButtonKeys>().ReassignRelations(false);
		}, true));
	}

	public void Resume()
	{
		StageScript.Instance.Resume();
		PanelManager.Instance.Pop(true);
	}

	public void Exit()
	{
		PanelManager.Instance.ShowDialog(Localization.Get("AbandonGame").ToUpper(), Localization.Get("AbandonGameConfirm"), OnExitDialog);
	}

	public void Settings()
	{
		PanelManager.Instance.Push("UI/Menu/Settings");
	}

	// Need function for message box to use as delegate - can only take one parameter!
	private void OnExitDialog(bool ok)
	{
		if (ok)
		{

			StageScript.Instance.ExitGame(false);
		}
	}
}
