/*
 * Drives a compass widget that points at Target from the main camera's ground-plane view.
 * doUpdate, which subclasses can override, turns the XZ offset into a snapped cone rotation, a 0-1
 * normalized distance and a flag for showing the cone. Update then smooths rotation, color, cone
 * alpha, center dot size and widget alpha toward those targets. Distance picks a far, middle or
 * near color. An optional ping makes the widget visible only shortly after each ping.
 */
using UnityEngine;
using Lorrevia.Utils;

/// <summary>
/// Displays a central circle and a cone towards the target.
/// </summary>
[RequireComponent(typeof (UIWidget))]
public class UICompass : MonoBehaviour
{
    public GameObject Target;
    /// <summary>
    /// The UISprite attached that will represent the angle/cone.
    /// </summary>
    public UISprite ConeSprite;

    /// <summary>
    /// The UISprite attached that will represent the dot center.
    /// </summary>
    public UISprite CenterSprite;

    public float PingInterval;
    public float PingLifetime;
    public float MaxDistance;
    public float MinDistanceAngle = 2.0f;

    /// <summary>
    /// Far in the past so that, with a ping lifetime set, the widget starts fully faded until the
    /// first ping.
    /// </summary>
    private float lastPingtime = -100000;
    private float targetDistance = 1f;
    private float targetRotationVel;
    private float targetRotation;
    private bool targetEnableAngle;
    private float targetConeAlphaVel;
    private Camera cam;
    /// <summary>
    /// Fade target for the whole widget. While it is 0, doUpdate leaves the previous targets
    /// untouched.
    /// </summary>
    protected float targetAlpha = 1.0f;
    private float centerSize;
    private float centerSizeVel;
    private UIWidget widget;
    private float targetAlphaVel;
    private Color color;
    private Vector3 colorLerpSpeed;

    /// <summary>
    /// Spread of the cone, as a fill amount.
    /// </summary>
    [Range(0, 1)]
    public float Spread = 0.25f;

    [Range(1, 8)]
    public int Slices = 4;

    public Color FarColor = Color.red;
    public Color MiddleColor = Color.yellow;
    public Color NearColor = Color.green;

    protected virtual void Start()
    {
        widget = GetComponent<UIWidget>();
        if (CenterSprite)
        {
            centerSize = CenterSprite.width;
        }
    }

    private void OnEnable()
    {
        cam = Camera.main;
    }

    protected virtual void doUpdate()
    {
        ConeSprite.fillAmount = Spread;

        if (targetAlpha > 0f && Target != null)
        {
            Vector2 vDiff = (Target.transform.position - cam.transform.position)._XZ();
            float dist = vDiff.magnitude;

            targetEnableAngle = dist > MinDistanceAngle;
            // Example: MinDistanceAngle 2 and MaxDistance 22 at distance 14 give 0.6, which Update
            // shows as MiddleColor. At 22 or beyond the value is 1, shown as FarColor.
            targetDistance = Mathf.InverseLerp(MinDistanceAngle, MaxDistance, dist);
            // Hide the cone if too close.
            if (targetEnableAngle)
            {
                vDiff.Normalize();

                // Calculate angle rotation and snap 
                targetRotation = (GameMath.VectorAngle(vDiff) - GameMath.VectorAngle(cam.transform.forward._XZ())) * Mathf.Rad2Deg;
                if (Slices > 1)
                {
                    float angleTarget = 360f/Slices;
                    // Example: with 4 slices the step is 90 degrees, so 50 degrees rounds to 90.
                    targetRotation = Mathf.Round(targetRotation/angleTarget)*angleTarget;
                }

                // Spread*180 is half the arc that a fillAmount of Spread covers, so this offset
                // centers the filled cone on the heading. Spread 0.25 fills 90 degrees and
                // subtracts 45.
                targetRotation -= Mathf.Lerp(0, 180, Spread);
            }
        }
    }

    protected void Ping()
    {
        lastPingtime = Time.time;
    }

    private void Update()
    {
        doUpdate();

        // Starts only if ping intervals is active.
        if (PingInterval > 0f && (Time.time - lastPingtime) > PingInterval)
        {
            lastPingtime = Time.time;
        }

        Color color2;
        if (targetDistance >= 1f)
        {
            color2 = FarColor;
        }
        else if (targetDistance >= 0.5f)
        {
            color2 = MiddleColor;
        }
        else
        {
            color2 = NearColor;
        }

        Vector3 colorLerpValue = Vector3.SmoothDamp(new Vector3(color.r, color.g, color.b), new Vector3(color2.r, color2.g, color2.b), ref colorLerpSpeed, 0.1f);
        color = new Color(colorLerpValue.x, colorLerpValue.y, colorLerpValue.z);

        // SmoothDampAngle handles the wrap at 360 degrees, so the cone turns the short way.
        ConeSprite.transform.localEulerAngles = new Vector3(0, 0, Mathf.SmoothDampAngle(ConeSprite.transform.localEulerAngles.z, targetRotation, ref targetRotationVel, 0.3f));
        ConeSprite.color = new Color(color.r, color.g, color.b, ConeSprite.alpha);
        ConeSprite.alpha = Mathf.SmoothDamp(
            ConeSprite.alpha,
            targetEnableAngle ? 1 : 0,
            ref targetConeAlphaVel,
            0.1f);
        if (CenterSprite)
        {
            CenterSprite.color = new Color(color.r, color.g, color.b, CenterSprite.alpha);
            // The center dot shrinks to half size while the cone is shown and returns to full size
            // when the target is close.
            CenterSprite.width = Mathf.RoundToInt(
                Mathf.SmoothDamp(
                    CenterSprite.width,
                    targetEnableAngle ? centerSize*0.5f : centerSize,
                    ref centerSizeVel,
                    0.1f));
            CenterSprite.height = CenterSprite.width;
        }

        widget.alpha = Mathf.SmoothDamp(
            widget.alpha,
            targetAlpha,
            ref targetAlphaVel, 0.3f);

        // Ping
        if (PingLifetime > 0f)
        {
            float t = (Time.time - lastPingtime)/PingLifetime;
            // Alpha stays full for the first half of the ping lifetime, then fades linearly over
            // the next tenth. With a 2 s lifetime the widget is fully visible for 1 s and gone at
            // 1.2 s.
            widget.alpha *= 1f - Mathf.Clamp01((t - 0.5f)*10f);
        }
    }
}
