/*
 * Floats a text label above a tomb when the local character stands close to it and the stage is in
 * the playing state. Start creates a child target and a label instance, parented to the panel
 * manager, that follows the target. doUpdate, driven by the DistanceBasedUpdate base class at the
 * rates set in Start, eases the label's alpha toward 1 or 0. Enabling, disabling and destroying
 * the tomb are mirrored onto the label instance.
 */
using Lorrevia.Utils;
using UnityEngine;

public class TombName : DistanceBasedUpdate
{
    private const float _MaxDistance = 16f;
    private const float _MinDistance = 4f;

    public string TombText;

    private GameObject targetTransform;
    private GameObject labelInstance;
    private UILabel label;
    /// <summary>
    /// Velocity state that Mathf.SmoothDamp carries between doUpdate calls.
    /// </summary>
    private float alphaLerp;

    protected override float MaxDistance
    {
        get
        {
            return _MaxDistance;
        }
    }

    protected override float MinDistance
    {
        get
        {
            return TombName._MinDistance;
        }
    }


    private void Start()
    {
        // Without a local character the component is disabled before anything is created.
        // labelInstance then stays null, which is why OnDestroy, OnEnable and OnDisable check it.
        if (StageScript.Instance.LocalCharacter == null)
        {
            this.enabled = false;
            return;
        }

        // A child placed at the tomb's origin gives the follow script a transform to track.
        targetTransform = new GameObject("Target");
        targetTransform.transform.parent = this.transform;
        targetTransform.transform.localPosition = Vector3.zero;
        targetTransform.transform.localRotation = Quaternion.identity;
        GameObject prefab = Resources.Load<GameObject>("UI/HUD/TombName");
        // The label is parented to the panel manager rather than to the tomb, so its lifetime and
        // active state must be handled by this component.
        labelInstance = (GameObject)Instantiate(
            prefab,
            PanelManager.Instance.transform);
        labelInstance.transform.localScale = Vector3.one;

        labelInstance.GetComponent<MilkUIFollowTarget>().target = targetTransform.transform;
        label = labelInstance.GetComponentInChildren<UILabel>();
        label.text = TombText;
        label.alpha = 0;

        var mainCam = Camera.main;
        if (mainCam != null)
        {
            this.RefTransform = mainCam.transform;
        }

        this.FastUpdateRate = 1 / 60f;
        this.SlowUpdateRate = 2;
    }



    protected override void doUpdate()
    {
        // The label is shown only when the local character is between 0.9 and 3 units away, and is
        // forced hidden outside the Playing state.
        float showLabel = GameMath.Between(0.9f, 3f, Vector3.Distance(StageScript.Instance.LocalCharacter.transform.position, this.transform.position)) ? 1 : 0;
        if (StageScript.Instance.State != StageScript.StageState.Playing)
        {
            showLabel = 0;
        }
        // Easing stops once the alpha reaches its target. SmoothDamp uses a 0.2 s smooth time, a
        // maximum speed of 8 and unscaled delta time, so the fade still runs while the game is
        // paused.
        if (!Mathf.Approximately(label.alpha, showLabel))
        {
            label.alpha = Mathf.SmoothDamp(label.alpha, showLabel, ref this.alphaLerp, 0.2f, 8f, Time.unscaledDeltaTime);
        }
    }


    private void OnDestroy()
    {
        if (labelInstance != null)
        {
            Destroy(labelInstance);
        }
    }

    /// <summary>
    /// Reactivates the separately parented label before the base class resumes its updates.
    /// </summary>
    protected override void OnEnable()
    {
        if (labelInstance != null)
        {
            labelInstance.SetActive(true);
        }
        base.OnEnable();
    }

    protected override void OnDisable()
    {
        if (labelInstance != null)
        {
            labelInstance.SetActive(false);
        }
        base.OnDisable();
    }
}
