/*
 * Floats this character's gamertag above its head. Start places a child target above the character
 * at its configured height and instantiates a name-tag prefab under the panel manager that follows
 * that target. Each frame the tag fades toward visible only while the local character is between
 * 1.5 and 4 units away, and it stays hidden during the intro. Because the tag lives outside this
 * object, it is destroyed or hidden explicitly.
 */
using UnityEngine;
using Lorrevia.Utils;

internal class PlayerName : MonoBehaviour
{
    GameObject nameTargetTransform;
    GameObject ingamePlayerName;
    UILabel nameLabel;
    float alphaLerp;

    void Start()
    {
        // Without a local character, the component disables itself so Update never runs and no tag
        // is created.
        if(!StageScript.Instance.HasLocalCharacter)
        {
            this.enabled = false;
            return;
        }

        var body = GetComponent<CharacterBody>();
        var controller = GetComponent<EntityController>();

        nameTargetTransform = new GameObject("Target");
        nameTargetTransform.transform.parent = transform;

        var clothingData = CharacterManager.GetCharacter(body.Clothing.CharacterId);
        var height = clothingData.Height;
        // Sits 0.2 above the character's height; for example, a height of 1.8 puts the target at
        // 2.0.
        nameTargetTransform.transform.localPosition = new Vector3(0f, height + 0.2f, 0f);
        nameTargetTransform.transform.localRotation = Quaternion.identity;

        ingamePlayerName = Resources.Load<GameObject>("UI/HUD/IngamePlayerName");
        ingamePlayerName = Instantiate(ingamePlayerName, PanelManager.Instance.transform);
        ingamePlayerName.transform.localScale = Vector3.one;

        var tagFollowTarget = ingamePlayerName.GetComponent<MilkUIFollowTarget>();
        tagFollowTarget.target = nameTargetTransform.transform;

        nameLabel = ingamePlayerName.GetComponentInChildren<UILabel>();
        nameLabel.text = controller.Selection.Gamertag;
        nameLabel.alpha = 0f;
    }

    void Update()
    {
        // The target alpha is 1 when the distance falls within 1.5–4 by GameMath.Between, and 0
        // otherwise. A character 3 units away aims for 1; one 6 units away aims for 0.
        var a = GameMath.Between(1.5f, 4f, Vector3.Distance(StageScript.Instance.LocalCharacter.transform.position, transform.position)) ? 1f : 0f;
        if (StageScript.Instance.State == StageScript.StageState.Intro)
            a = 0f;

        if (!Mathf.Approximately(nameLabel.alpha, a))
        {
            // Smooths over about 0.2 seconds at a maximum of 8 alpha per second, using unscaled
            // delta time so it still animates while paused.
            nameLabel.alpha = Mathf.SmoothDamp(nameLabel.alpha, a, ref alphaLerp, 0.2f, 8f, Time.unscaledDeltaTime);
        }
    }

    void OnDestroy()
    {
        if (ingamePlayerName != null)
            Destroy(ingamePlayerName);
    }

    void OnDisable()
    {
        // The tag is parented to the panel manager rather than this object, so disabling this
        // object does not hide it automatically.
        if (ingamePlayerName != null)
            ingamePlayerName.SetActive(false);
    }
}
