/*
 * Waits for the slideshow-finished message, starts an optional audio snapshot transition over one
 * second, then loads the named scene asynchronously.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class IntroLoadScript : MonoBehaviour
{
	public string SceneName;
	public AudioMixerSnapshot AudioSnapshot;

	/// <summary>
	/// The name matches the END_CALLBACK message that IntroScript sends to this object.
	/// </summary>
	public void OnIntroFinished()
	{
		if ( AudioSnapshot != null )
		{
			AudioSnapshot.TransitionTo( 1.0f );
		}
		StartCoroutine( LoadScene( SceneName ) );
	}

	private IEnumerator LoadScene( string name )
	{
		AsyncOperation op = SceneManager.LoadSceneAsync( name );
		op.allowSceneActivation = true;
		yield return op;
	}
}
