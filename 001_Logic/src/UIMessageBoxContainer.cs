/*
 * Message box dialogs. The base class finds its parts by child name suffix, shows them with text
 * and an optional AudioGroup sound, and reports button presses through callback.
 * UIImageBoxContainer reuses it to show a texture with only an OK button.
 * UIInputMessageBoxContainer adds a text field whose contents go to inputCallback after callback
 * has run. The protected Show sets the shared title and body, and the public overloads then choose
 * which buttons are active.
 */
using System;
using Lorrevia.Utils;
using UnityEngine;

/// <summary>
/// A dialog with a title, a body and either an OK button or Yes and No buttons, found by name suffix
/// under the dialog. A button reports through callback: OK and Yes true, No false.
/// </summary>
public class UIMessageBoxContainer : MonoBehaviour
{
    public string TitleTag = "Title";
    public string BodyTag = "Body";
    public string OkButtonTag = "Ok";
    public string YesButtonTag = "Yes";
    public string NoButtonTag = "No";

    /// <summary>
    /// Invoked once per button press. The handlers clear mIsVisible but never deactivate the
    /// dialog, so nothing in these classes closes it.
    /// </summary>
    public Action<bool> callback;

    protected GameObject title;
    protected GameObject body;
    protected GameObject okButton;
    protected GameObject yesButton;
    protected GameObject noButton;

    /// <summary>
    /// Guards activation, so a Show on an already visible box only replaces text and replays the
    /// sound. Either button clears it.
    /// </summary>
    protected bool mIsVisible;

    /// <summary>
    /// Finds the parts, hidden ones too, and wires OK and Yes to OnButtonYes, No to OnButtonNo.
    /// </summary>
    protected virtual void Awake()
    {
        title = gameObject.GetChildWithSuffix(TitleTag, true);
        body = gameObject.GetChildWithSuffix(BodyTag, true);
        okButton = gameObject.GetChildWithSuffix(OkButtonTag, true);
        yesButton = gameObject.GetChildWithSuffix(YesButtonTag, true);
        noButton = gameObject.GetChildWithSuffix(NoButtonTag, true);

        if (okButton != null)
        {
            UIEventListener.Get(okButton).onClick += OnButtonYes;
        }
        if (yesButton != null)
        {
            UIEventListener.Get(yesButton).onClick += OnButtonYes;
        }
        if (noButton != null)
        {
            UIEventListener.Get(noButton).onClick += OnButtonNo;
        }
    }

    /// <summary>
    /// Shows the box with its title and body text and plays its sound; the buttons are set by the
    /// public overloads.
    /// </summary>
    protected virtual void Show(string titleText, string bodyText)
    {
        if (!mIsVisible)
        {
            NGUITools.SetActive(gameObject, true);
        }

        SetText(title, titleText);
        SetText(body, bodyText);

        // The sound plays on every Show call, including repeats while the box is already visible.
        AudioGroup group = GetComponent<AudioGroup>();
        if (group != null)
        {
            group.Play();
        }

        mIsVisible = true;
    }

    /// <summary>Shows the box with the OK button only.</summary>
    public virtual void Show(string titleText, string bodyText, string okText)
    {
        Show(titleText, bodyText);

        // Yes and No are hidden first so that a box reused after a Yes/No prompt shows only OK.
        NGUITools.SetActive(yesButton, false);
        NGUITools.SetActive(noButton, false);
        if (okButton != null)
        {
            NGUITools.SetActive(okButton, true);
            SetText(okButton, okText);
        }
    }

    /// <summary>Shows the box with the Yes and No buttons.</summary>
    public virtual void Show(string titleText, string bodyText, string yesText, string noText)
    {
        Show(titleText, bodyText);

        // OK is hidden first so that a box reused after an OK prompt shows only Yes and No.
        NGUITools.SetActive(okButton, false);
        if (yesButton != null)
        {
            NGUITools.SetActive(yesButton, true);
            SetText(yesButton, yesText);
        }
        if (noButton != null)
        {
            NGUITools.SetActive(noButton, true);
            SetText(noButton, noText);
        }
    }

    protected virtual void OnButtonYes(GameObject go)
    {
        mIsVisible = false;
        if (callback != null)
        {
            callback(true);
        }
    }

    protected virtual void OnButtonNo(GameObject go)
    {
        mIsVisible = false;
        if (callback != null)
        {
            callback(false);
        }
    }

    /// <summary>Sets the text of the first label on or under the part, if both are there.</summary>
    private static void SetText(GameObject part, string text)
    {
        if (part == null)
        {
            return;
        }
        UILabel label = part.GetComponentInChildren<UILabel>(true);
        if (label != null)
        {
            label.text = text;
        }
    }
}

[AddComponentMenu("Game/UI/Image Box Container")]
public class UIImageBoxContainer : UIMessageBoxContainer
{
    public UITexture texture;

    protected override void Awake()
    {
        // Overrides without calling base.Awake, so only the OK button is looked up and wired.
        // Title, body, Yes and No stay null.
        okButton = gameObject.GetChildWithSuffix(OkButtonTag);
        if (okButton != null)
        {
            UIEventListener.Get(okButton).onClick += OnButtonYes;
        }
    }

    public void Show(Texture2D texture)
    {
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

        // Assigns the passed image to the UITexture field, which shares the parameter's name.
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
        // The plain callback gets true first, then inputCallback gets the text as it stands at the
        // click.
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
        // The default text doubles as the prefilled value. The character limit defaults to 25, and
        // the last line selects the input through UICamera.
        textInput.defaultText = defaultText;
        textInput.value = defaultText;
        textInput.characterLimit = maxCharacters;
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
