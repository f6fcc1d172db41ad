using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays one-off sounds from Resources/Sounds by name, outside SoundManager's fixed clip set. The
/// object is created on first use and kept across scenes; each sound gets a free AudioSource, and
/// a new one is added when all are busy.
/// </summary>
public class Audio : MonoBehaviour
{
	private static Audio instance;

	private List<AudioSource> sources = new List<AudioSource>();

	public static Audio Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject();
				go.name = "Audio";
				DontDestroyOnLoad(go);
				instance = go.AddComponent<Audio>();
			}
			return instance;
		}
	}

	/// <summary>
	/// name is the path under Resources/Sounds, e.g. "UI/boost". A missing clip only logs.
	/// </summary>
	public static void PlaySound(string name, float volume = 1f, float delay = 0f, float pitch = 1f)
	{
		AudioClip clip = Resources.Load("Sounds/" + name) as AudioClip;
		if (clip == null)
		{
			Debug.LogWarning("Audio: no sound Sounds/" + name);
			return;
		}

		if (delay > 0f)
		{
			Instance.StartCoroutine(Instance.PlayDelayed(clip, volume, delay, pitch));
		}
		else
		{
			Instance.Play(clip, volume, pitch);
		}
	}

	public void playAudioClip(AudioClip clip, float volume)
	{
		if (clip == null)
			return;
		Play(clip, volume, 1f);
	}

	private IEnumerator PlayDelayed(AudioClip clip, float volume, float delay, float pitch)
	{
		yield return new WaitForSeconds(delay);
		Play(clip, volume, pitch);
	}

	private void Play(AudioClip clip, float volume, float pitch)
	{
		AudioSource source = GetFreeSource();
		source.clip = clip;
		source.volume = volume;
		source.pitch = pitch;
		source.Play();
	}

	private AudioSource GetFreeSource()
	{
		foreach (AudioSource source in sources)
		{
			if (!source.isPlaying)
				return source;
		}
		AudioSource added = gameObject.AddComponent<AudioSource>();
		sources.Add(added);
		return added;
	}

	private void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}
}
