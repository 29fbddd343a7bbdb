/*
 * Holds a finale key's index and picked state; Picked records the pickup and deactivates the key's
 * GameObject.
 */
using UnityEngine;

public class FinaleKeyInstance : MonoBehaviour
{
    byte keyIndex;
    bool isPicked;

    public byte KeyIndex { get { return keyIndex; } }
    public bool IsPicked { get { return isPicked; } }

    public void Init(byte keyIndex)
    {
        this.keyIndex = keyIndex;
    }

	public void Picked()
    {
        isPicked = true;
        gameObject.SetActive(false);
    }
}
