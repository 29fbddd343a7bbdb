/*
 * Panel shown while waiting for the main player's gamepad: Start clears the input indices, then
 * Update polls every frame until a gamepad performs a menu interaction.
 */
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Input;
using System.Collections.Generic;
using UnityEngine;

public class GamepadDisconnectedScript : MonoBehaviour
{
    public bool WasPaused;

    // Use this for initialization
    void Start()
    {
        InputManager.ClearIndices();
        Debug.Log("Starting GamepadDisconnected");
    }
	
	// Update is called once per frame
	void Update ()
    {
        // Nothing happens until the platform reports a gamer for the main player index.
        ISignedInGamer gamer = PlatformInterface.Instance.GetGamer(Lorrevia.GameUtils.Mode.GameManager.MainPlayerIndex.Value);

        if (gamer == null)
            return;

        GamepadIndex gamepad = default(GamepadIndex);
        if (InputManager.MenuInteract(out gamepad))
        {
            gamer.SetMainGamepad(gamepad);

            List<GamepadIndex> indices = new List<GamepadIndex>();

            indices.Add(gamepad);
            
            // From then on, input comes only from the chosen gamepad and GamepadIndex.None, which
            // is added only when the chosen pad is not itself None.
            if (gamepad != GamepadIndex.None)
                indices.Add(GamepadIndex.None);

            InputManager.SetIndices(indices);

            Resume();
        }
	}

    void Resume()
    {
        // Only a stage that was not already paused before the panel appeared is resumed, so an
        // earlier pause is kept.
        if (!WasPaused && BaseStageScript.HasInstance)
            StageScript.Instance.Resume();

        PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.Both);
        PanelManager.Instance.Pop(true);
    }
}
