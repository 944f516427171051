// Stand-in for Unity audio: no sound device; AudioSource keeps the state the scripts set and read back
// (clip, playing on simulated time, loop, volume, mute, scheduled plays, one-shots); AudioClip has a length.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		readonly float clipLength;

		// host side: a blank clip of that length in seconds
		public AudioClip(string name, float length)
		{
			this.name = name;
			clipLength = length;
		}

		public float length { get { return clipLength; } }
	}

	public class AudioSource : Behaviour
	{
		double startAt = -1;

		public AudioClip clip;
		public bool loop;
		public bool mute;
		public bool playOnAwake;
		public float volume = 1f;
		public float spatialBlend;
		public float maxDistance = 500f;
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
		// host side: what PlayOneShot played last and how many times it was called
		public AudioClip lastOneShot;
		public int oneShotCount;

		public bool isPlaying
		{
			get
			{
				if (startAt < 0)
				{
					return false;
				}
				if (loop || clip == null || clip.length <= 0 || EngineHost.time < startAt)
				{
					return true;
				}
				return EngineHost.time < startAt + clip.length;
			}
		}
		public float time { get { return isPlaying && EngineHost.time > startAt ? (float)(EngineHost.time - startAt) : 0f; } }

		public void Play() { startAt = EngineHost.time; }
		public void PlayScheduled(double dspTime) { startAt = dspTime; }
		public void Stop() { startAt = -1; }
		public void PlayOneShot(AudioClip c) { PlayOneShot(c, 1f); }
		public void PlayOneShot(AudioClip c, float volumeScale)
		{
			lastOneShot = c;
			oneShotCount++;
		}
	}

	public static class AudioSettings
	{
		public static double dspTime { get { return EngineHost.time; } }
	}
}
