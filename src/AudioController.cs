using System.Collections;
using UnityEngine;

/// <summary>
/// Plays the game's sounds: each on its own AudioSource under this object, at the volume of its
/// group's option. A one-shot source is released after SOUND_SECONDS unless the caller made it
/// loop; a looping one lives until FadeOutSound.
/// </summary>
public class AudioController : Singleton<AudioController>
{
	const float SOUND_SECONDS = 1f;
	const float MAX_OPTION_LEVEL = 3f;

	public AudioSource PlaySound(SoundEnum sound, AudioGroupEnum group = AudioGroupEnum.SoundEffects, float volume = 1f)
	{
		GameObject soundObject = new GameObject(sound.ToString());
		soundObject.transform.SetParent(transform, false);
		AudioSource source = soundObject.AddComponent<AudioSource>();
		source.volume = volume * GetGroupVolume(group);
		source.Play();
		StartCoroutine(ReleaseWhenDone(source));
		return source;
	}

	public void FadeOutSound(AudioSource source, float seconds)
	{
		if (source != null) StartCoroutine(FadeOut(source, seconds));
	}

	private float GetGroupVolume(AudioGroupEnum group)
	{
		OptionsController options = Singleton<OptionsController>.instance;
		if (options == null) return 1f;
		return (group == AudioGroupEnum.Music ? options.optionMusic : options.optionVolume) / MAX_OPTION_LEVEL;
	}

	private IEnumerator ReleaseWhenDone(AudioSource source)
	{
		yield return new WaitForSeconds(SOUND_SECONDS);
		if (source != null && !source.loop)
		{
			source.Stop();
			Destroy(source.gameObject);
		}
	}

	private IEnumerator FadeOut(AudioSource source, float seconds)
	{
		float startVolume = source.volume;
		float time = 0;
		while (source != null && time < seconds)
		{
			time += Time.deltaTime;
			source.volume = Mathf.Lerp(startVolume, 0, time / seconds);
			yield return null;
		}
		if (source != null)
		{
			source.Stop();
			Destroy(source.gameObject);
		}
	}
}
