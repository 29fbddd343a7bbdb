/*
 * Base pickable object: Picked flags it as picked and deactivates its GameObject, while Sabotage
 * only sets a flag and leaves the object active.
 */
using UnityEngine;

public class PickableItem : MonoBehaviour
{
    private bool isPicked,isSabotaged;

    public bool IsPicked { get { return isPicked; } }
    public bool IsSabotaged { get { return isSabotaged; } }

    public void Picked()
    {
        isPicked = true;

        this.gameObject.SetActive(false);
    }

    public void Sabotage() {
        isSabotaged = true;
    }
}
