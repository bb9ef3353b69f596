/*
 * Measures unscaled real time from Start and loads the "start" scene once more than ten seconds
 * have passed.
 */
using UnityEngine;

public class LoaderTest : MonoBehaviour
{
	private float startTime;

	private void Start()
	{
		startTime = Time.realtimeSinceStartup;
	}

	private void Update()
	{
		if ( Time.realtimeSinceStartup - startTime > 10.0f )
		{
			Application.LoadLevel( "start" );
		}
	}
}
