/*
 * Plays a sound only while AudioManager reports a free audio source and returns true; otherwise
 * the sound is skipped and false is returned.
 */
using AM.AudioSystem;

public static class M3_LowPriorityAudio
{
	public static bool TryPlayOnce(AudioSample sample)
	{
		if (AudioManager.HasFreeAudioSource)
		{
			AudioManager.PlayOnce(sample);
			return true;
		}
		else
			return false;
	}

	public static bool TryPlay(AudioSample sample)
	{
		if (AudioManager.HasFreeAudioSource)
		{
			AudioManager.Play(sample);
			return true;
		}
		else
			return false;
	}
}
