/*
 * Modal text-entry box. Show fills the title, body and button labels, then activates and focuses
 * the input field; either button hides the field and reports the result through callback. Awake
 * locates the OK and Cancel buttons with SceneUtils.GetChildWithSuffix using the two tag fields,
 * so those children must exist before Show is called or a click happens.
 */
using UnityEngine;

[AddComponentMenu("Game/UI/Text Input Container")]
public class UITextInputContainer : MonoBehaviour {

	/// <summary>
	/// Suffixes Awake uses to find the two buttons; changing them after Awake has no effect.
	/// </summary>
	public string OkButtonTag = "Ok";
	public string CancelButtonTag = "Cancel";

	public UILabel title;
	public UILabel body;
	GameObject okButton;
	GameObject cancelButton;
	public UIInput inputLabel;

	public bool isVisible {
		get {
			return mIsVisible;
		}
	}

	public System.Action<bool, string> callback;

	bool mIsVisible;

	void Awake() {
		okButton = Lorrevia.Utils.SceneUtils.GetChildWithSuffix(gameObject, OkButtonTag );
		cancelButton = Lorrevia.Utils.SceneUtils.GetChildWithSuffix(gameObject, CancelButtonTag );

		UIEventListener.Get(okButton).onClick += OnButtonYes;
		UIEventListener.Get(cancelButton).onClick += OnButtonNo;
	}

	/// <summary>
	/// Confirm hides only the input field, not the container, and passes true along with the
	/// entered text.
	/// </summary>
	void OnButtonYes(GameObject go) {
		mIsVisible = false;
		inputLabel.enabled = false;
		NGUITools.SetActive(inputLabel.gameObject, false);
		if ( callback != null ) {
			callback(true, inputLabel.value);
		}
	}

	/// <summary>
	/// Cancel does the same teardown as confirm but reports false; the current text is still
	/// passed.
	/// </summary>
	void OnButtonNo(GameObject go) {
		mIsVisible = false;
		inputLabel.enabled = false;
		NGUITools.SetActive(inputLabel.gameObject, false);
		if ( callback != null ) {
			callback(false, inputLabel.value);
		}
	}

	/// <summary>
	/// The game object and the input field are activated before labels are set.
	/// </summary>
	public void Show(string titleText, string bodyText, string okText, string cancelText, string defaultText) {

		NGUITools.SetActive(gameObject, true);
		NGUITools.SetActive(inputLabel.gameObject, true);
		inputLabel.enabled = true;

		title.text = titleText;
		body.text = bodyText;
     
        // Each button's caption is the first UILabel found under it.
        okButton.GetComponentInChildren<UILabel>().text = okText;
		cancelButton.GetComponentInChildren<UILabel>().text = cancelText;

		inputLabel.value = defaultText;
		// Gives keyboard focus to the input so typing goes straight into it.
		UICamera.selectedObject  = inputLabel.gameObject;

		if (mIsVisible == false) {
			mIsVisible = true;
			
		}
	}
}
