using UnityEngine;

/// <summary>
/// Plays the object's animation once, a random time (0 to m_maxDelay seconds) after each enable.
/// </summary>
public class RandomAnimationDelay : MonoBehaviour
{
	public float m_maxDelay = 1.0f;

	private float m_playTime = -1.0f;

	private void OnEnable()
	{
		m_playTime = Time.time + Random.Range(0.0f, m_maxDelay);
	}

	private void Update()
	{
		if (m_playTime < 0.0f || Time.time < m_playTime)
			return;
		m_playTime = -1.0f;
		if (animation != null)
			animation.Play();
	}
}
