/*
 * Replaces the UIGrid's sort with one that orders children by the number parsed from each name's
 * first suffix. When those numbers are equal, it falls back to string.Compare of the full suffix.
 */
using Lorrevia.Utils;
using UnityEngine;

/// <summary>
/// Sorts grids in which children names contain numbers, example "Player1", "Player2", "Player3"
/// </summary>
[RequireComponent(typeof (UIGrid))]
[AddComponentMenu("NGUI/Interaction/Grid Sort")]
[ExecuteInEditMode]
public class UIGridSort : MonoBehaviour
{
    private void Awake()
    {
        UIGrid grid = GetComponent<UIGrid>();
        // Force a custom mode
        grid.onCustomSort = CustomSort;
    }

    public static int CustomSort(Transform a, Transform b)
    {
        string aSuffix = SceneUtils.GetFullSuffix(a.name);
        string bSuffix = SceneUtils.GetFullSuffix(b.name);

        int aFirstSuffix = 0;
        int bFirstSuffix = 0;
        bool hasSuffix = true;
        // TryParse leaves 0 when the suffix is not a number, so such names sort as if numbered 0.
        hasSuffix |= int.TryParse(SceneUtils.GetFirstSuffix(a.name), out aFirstSuffix);
        hasSuffix |= int.TryParse(SceneUtils.GetFirstSuffix(b.name), out bFirstSuffix);
        if (hasSuffix && aFirstSuffix != bFirstSuffix)
        {
            return aFirstSuffix - bFirstSuffix;
        }

        return string.Compare(aSuffix, bSuffix);
    }
}
