/*
 * Hook for rewriting each localized slide text before it is shown. The base version returns the
 * text unchanged.
 */
using UnityEngine;

public class IntroTextProcessor : MonoBehaviour
{
	public virtual string Process( string text )
	{
		return text;
	}
}
