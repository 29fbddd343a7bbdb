using System;
using Lorrevia.Utils;
using UnityEngine;

[AddComponentMenu("Game/UI/Image Box Container")]
public class UIImageBoxContainer : UIMessageBoxContainer
{
    public UITexture texture;

    /// <summary>
    /// Base Awake is not called; only the OK button is wired, and it goes to OnButtonYes.
    /// </summary>
    protected override void Awake()
    {
        okButton = gameObject.GetChildWithSuffix(OkButtonTag);
        if (okButton != null)
        {
            UIEventListener.Get(okButton).onClick += OnButtonYes;
        }
    }

    public void Show(Texture2D texture)
    {
        // Only the first Show activates the box and hides yes and no; later calls swap the texture
        // and replay the sound.
        if (!mIsVisible)
        {
            NGUITools.SetActive(gameObject, true);

            NGUITools.SetActive(yesButton, false);
            NGUITools.SetActive(noButton, false);
        }

        AudioGroup group = GetComponent<AudioGroup>();
        if (group != null)
        {
            group.Play();
        }

        this.texture.mainTexture = texture;

        if (!mIsVisible)
        {
            mIsVisible = true;
        }
    }
}

public class UIInputMessageBoxContainer : UIMessageBoxContainer
{
    public string TextInputTag = "TextInput";
    protected UIInput textInput;

    public Action<bool, string> inputCallback;

    protected override void Awake()
    {
        // Base runs first so the buttons are wired before the text input is looked up.
        base.Awake();

        // Link the UIInput
        GameObject textInputGo = gameObject.GetChildWithSuffix(TextInputTag);
        if (textInputGo != null)
        {
            textInput = textInputGo.GetComponent<UIInput>();
        }
    }

    protected override void OnButtonYes(GameObject go)
    {
        // The base handler runs before the callback; yes passes true, no passes false, and both
        // pass the current text.
        base.OnButtonYes(go);

        if (inputCallback != null)
        {
            inputCallback(true, textInput.value);
        }
    }

    protected override void OnButtonNo(GameObject go)
    {
        base.OnButtonNo(go);

        if (inputCallback != null)
        {
            inputCallback(false, textInput.value);
        }
    }


    public void Show(string titleText, string bodyText, string defaultText, string okText, int maxCharacters = 25)
    {
        base.Show(titleText, bodyText, okText);
        textInput.defaultText = defaultText;
        // The default text is also filled in as the editable value.
        textInput.value = defaultText;
        textInput.characterLimit = maxCharacters;
        // Focuses the input so typing goes there at once.
        UICamera.selectedObject = textInput.gameObject;
    }

    public void Show(string titleText, string bodyText, string defaultText, string yesText, string noText, int maxCharacters = 25)
    {
        base.Show(titleText, bodyText, yesText, noText);
        textInput.defaultText = defaultText;
        textInput.value = defaultText;
        textInput.characterLimit = maxCharacters;
        UICamera.selectedObject = textInput.gameObject;
    }
}
