/*
 * Transition scene that fades out the music, waits half a real-time second, then opens the section
 * named by the static LoadSection, which callers set before this scene starts. For a stage, it
 * loads the new scene additively and makes it active. It then waits until the stage reports it has
 * loaded and releases the UI draw calls. Only after that does it unload the previous scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class StageLoader : MonoBehaviour {
    public enum Sections {
        MainMenu,
        Stage,
        EndGame,
    }

    public static Sections LoadSection = Sections.MainMenu;

    void Start() {
        StartCoroutine(LoadStage());
    }
    IEnumerator LoadStage() {
        //fade out music
        if (JukeboxScript.Instance != null) {
            var mainMixer = JukeboxScript.MainMixer;
            if (mainMixer != null) {
                var fadeSnapshot = mainMixer.FindSnapshot("Fade");
                if (fadeSnapshot != null) {
                    fadeSnapshot.TransitionTo(2f);
                }
            }
        }
        
        // A real-time wait, so the delay still passes when the time scale is zero.
        yield return new WaitForSecondsRealtime(0.5f);

        switch(LoadSection) {
            case Sections.MainMenu:
                SceneManager.LoadScene("MainMenu", LoadSceneMode.Single);
                break;
            case Sections.Stage:
                //remember the current scene
                Scene currentStage = SceneManager.GetActiveScene();

                //load the new one additively
                yield return SceneManager.LoadSceneAsync("Stage", LoadSceneMode.Additive);
                
                //change the active scene
                SceneManager.SetActiveScene(SceneManager.GetSceneAt(SceneManager.sceneCount - 1));

                // Polls once per frame until the new stage's StageScript reports Loaded, and the
                // old scene stays loaded meanwhile.
                while (!StageScript.Instance.Loaded) {
                    yield return new WaitForEndOfFrame();
                }

                UIDrawCall.ReleaseAll();

                yield return SceneManager.UnloadSceneAsync(currentStage);
                break;
            case Sections.EndGame:
                MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.EndGame;
                SceneManager.LoadScene("MainMenu", LoadSceneMode.Single);
                break;
        }
    }
}
