using Lorrevia.Utils;
using UnityEngine;

/// <summary>
/// Definition that holds possible values for skeleton bone names.
/// Please refer to Resources/BoneNames.asset for more information.
/// </summary>
[CreateAssetMenu(menuName = "Definitions/Studio/Bone Name Definition")]
public class BoneNameDefinition : ScriptableObject
{

    /// <summary>
    /// List of unify bone  id's and its possible string representations.
    /// </summary>
    public BoneName[] BoneNameList;

    /// <summary>
    /// Structure containing bone id & name. Used to define each individual string entry.
    /// </summary>
    [System.Serializable]
    public struct BoneName
    {
        /// <summary>
        /// Unique bone id.
        /// </summary>
        public string BoneId;

        /// <summary>
        /// Possible bone names that equals to this id.
        /// </summary>
        public string[] BoneNames;
    }

    /// <summary>
    /// Finds a bone within the given parent. Parent must contain  a animator. Please refer to the description of
    /// the BoneNames file regarding list of usable bone ids.
    /// </summary>
    /// <param name="parent">Parent that contains an animator.</param>
    /// <param name="boneName">Bone id (not bone name string).</param>
    /// <returns>Found bone reference.</returns>
    public GameObject FindBone(GameObject parent, string boneName)
    {
        // Entries are searched in array order, and within an entry each alternative name is tried
        // in turn; the first bone found wins, so more specific names should come first.
        foreach (BoneName b in BoneNameList)
            if (b.BoneId == boneName)
                foreach (string bn in b.BoneNames)
                {
                    // A null result here is treated as "try the next alternative name", not as
                    // failure.
                    GameObject bone = SceneUtils.GetChild(parent, bn, false, true);
                    if (bone != null)
                        return bone;
                }
        // Returns null when the id has no entry or none of its names match a child of parent.
        return null;
    }
}
