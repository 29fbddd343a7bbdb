using UnityEngine;

/// <summary>
/// Scene object that is hidden when done instead of destroyed, so it can be played again.
/// </summary>
public class PooledObject : MonoBehaviour
{
    public virtual void Awake()
    {
    }

    public virtual void Start()
    {
    }

    public virtual void Update()
    {
    }

    /// <summary>
    /// Returns the object to the pool: it is hidden until it is enabled again.
    /// </summary>
    public void Destroy()
    {
        gameObject.SetActive(false);
    }
}
