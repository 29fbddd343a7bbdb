/*
 * Resets shared game, stats, config, progress and input state when the start menu loads, then
 * waits for a menu interaction from a gamepad or a click. A press resolves the signed-in gamer for
 * that pad, showing the platform sign-in first when there is none or when forced. The gamer is
 * bound to the pad and the loading panel is shown. The player is only chosen once a storage device
 * is ready, possibly after an asynchronous prompt. Choosing the player sets the input indices and
 * creates the per-player singletons.
 */
using Lorrevia.Game.Network;
using UnityEngine;
using Lorrevia.Game;
using Lorrevia.Input;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Game.Storage;
using System;
using System.Collections.Generic;
using Lorrevia;

public class PressAToStart : MonoBehaviour
{
	private InviteAcceptedArgs inviteAccepted;
	/// <summary>
	/// True only while the storage device prompt is open. It stops Update and OnClick from starting
	/// another press until OnStorageSelected resets it.
	/// </summary>
	private bool interacting = false;
	
	private void Start()
	{
		GameManager.Clear();
		GameManager.ClearMainPlayer();
		GameStats.ClearInstance();
		MilkParty.Clear();
		PlayerProgressManager.ClearInstance();
		// intentionally clear gameconfig. Config.GameConfig.Settings shouldn't persist between returns to menu
		Config.GameConfig.ClearInstance();
        // Clear InputManager default input indices (all gamers use all indices)
        InputManager.ClearIndices();
		// Each known gamer loses its bound gamepad and presence, so the next press binds a pad
		// from scratch.
		foreach(var gamer in Lorrevia.Game.PlatformInterface.Instance.Gamers)
		{
			gamer.ClearMainGamepad();
			Lorrevia.Game.PlatformInterface.Instance.ClearPresence(gamer.PlayerIndex);
		}
	}
	
	private void Update()
	{
		GamepadIndex gamepadIndex;
		if(!interacting && InputManager.MenuInteract(out gamepadIndex))
		{
			PressedA(gamepadIndex, false);
		}
	}
	
	public void PressedA(GamepadIndex whoPressed, bool forceShowSignIn)
	{
		UIButtonSound sound = GetComponentInChildren<UIButtonSound>();
		if(sound!=null) sound.OnInteract();
		Debug.Log("Press A to Start pressed by gamepad "+whoPressed);
		
		var gamer = Lorrevia.Game.PlatformInterface.Instance.GetGamer(whoPressed);
		// When no gamer is signed in on that pad, or when forced, the sign-in UI runs and
		// OnSignedIn continues the flow once it finishes.
		if(gamer==null || forceShowSignIn)
		{
			Lorrevia.Game.PlatformInterface.Instance.ShowSignIn(whoPressed, false, OnSignedIn);
		}
		else
		{
			GamerPressedA(gamer, whoPressed);
		}
	}
	
	public void OnClick()
	{
		if(interacting) return;
		// A click carries no pad, so Any is passed.
		PressedA(Lorrevia.GamepadIndex.Any, false);
	}
	
	private void GamerPressedA(ISignedInGamer gamer, GamepadIndex gamepad)
	{
		gamer.SetMainGamepad(gamepad);
		PanelManager.Instance.Switch("UI/Menu/LoadingPlayer", true, true);
		 
        // Without a ready storage device, PlayerChosen is deferred to the OnStorageSelected
        // callback.
        if(!StorageManager.Instance.PlayerStorageDeviceReady(gamer.PlayerIndex))
        {
			Debug.Log("Storage is not ready, asking for storage");
			interacting = true;
            StorageManager.Instance.AskForStorageDevice(gamer.PlayerIndex, this.OnStorageSelected);
        }
		else
		{
	        PlayerChosen(gamer);
		}
	} 
    
	private void OnSignedIn(ISignedInGamer gamer, GamepadIndex gamepadIndex)
	{
		if(gamer!=null)
		{
			Debug.Log("Gamer signed in: "+gamepadIndex);
			// Exceptions are logged here instead of being thrown back into the sign-in callback.
			try
			{
				GamerPressedA(gamer, gamepadIndex);
			}
			catch(Exception x)
			{
				Debug.LogException(x);
			}
		}
		else
		{
			Debug.Log("Sign in cancelled");
		}			
	}
    private void PlayerChosen(ISignedInGamer gamer)
    {
		Debug.Log("Choosing main player: "+gamer.Gamertag+" - PlayerIndex "+gamer.PlayerIndex);
        GameManager.Clear();
        GameManager.SetMainPlayer(gamer.PlayerIndex);
		if(gamer.MainGamepad!=null)
		{
			// Example: main pad One gives [One, Any], while main pad Any gives only [Any],
			// avoiding a duplicate entry.
			List<GamepadIndex> gamepadIndices = new List<GamepadIndex>();
			gamepadIndices.Add(gamer.MainGamepad.Value);
            // Dont add GamepadIndex.Any if the main menu gamepad is already Any
            if (gamer.MainGamepad.Value!=GamepadIndex.Any )
            {
                gamepadIndices.Add(GamepadIndex.Any); 
            }
			InputManager.SetIndices(gamepadIndices);
		}
			
        // These are the same per-player singletons that Start clears, now created for the chosen
        // player.
        Config.GameConfig.InitInstance(gamer.PlayerIndex);
        GameStats.InitInstance(gamer.PlayerIndex);
		PlayerProgressManager.InitInstance(gamer.PlayerIndex);
    }
    
	private void OnStorageSelected(IStorageDevice device, PlayerIndex who)
	{
		interacting = false;
		if(device!=null)
		{
			Debug.Log("Storage device selected.");
	        // The player comes from the device's gamer, not from the who argument.
	        PlayerChosen(device.Gamer);
		}
		else
		{
			Debug.Log("No device selected.");
		}
	}
	
}
