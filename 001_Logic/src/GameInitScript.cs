/*
 * Waits each frame until the global config has loaded, then loads NextScene. If GameInit reported
 * an initialization error, it shows ErrorObject, fills Text with localized error text and the
 * exception, and stops updating.
 */
using UnityEngine;
using UnityEngine.Networking;
using Lorrevia;

class GameInitScript : MonoBehaviour {

    public string NextScene;
    public GameObject ErrorObject;
    public UILabel Text;

    void Update()
    {
        if(Config.GlobalConfig.Instance.ConfigLoaded)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(this.NextScene);
        }

        if(GameInit.Instance.InitializationError)
        {
            ErrorObject.SetActive(true);
            this.enabled = false;

            Text.text = "[b]"+Localization.Get("InitializationError")+"[/b]\n\n";
            Text.text += Localization.Get("InitializationErrorSteamWindows")+"\n\n";
            Text.text += GameInit.Instance.InitializationException.ToString();
        }
    }

}
