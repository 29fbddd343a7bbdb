/*
 * Lazily creates a shared "Lightsticks" object carrying this component; destroying it clears the
 * cached reference so the next access builds a new one.
 */
using UnityEngine;

internal class LightstickRoot : MonoBehaviour
{
	private static GameObject instance = null;

	public static GameObject Instance
	{
		get
		{
			if (LightstickRoot.instance == null)
			{
				LightstickRoot.instance = new GameObject("Lightsticks");
				LightstickRoot.instance.AddComponent<LightstickRoot>();
			}
			return LightstickRoot.instance;
		}
	}

	private void OnDestroy()
	{
		LightstickRoot.instance = null;
	}
}
