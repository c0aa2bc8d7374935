// Stand-in for UnityEngine's AudioSource: keeps what it was told to play and for how long it plays
// (by the unscaled game clock, as audio ignores the time scale); no sound is made, an engine log
// line tells when it starts or stops playing a clip.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        // When the clip started (or starts, when delayed) and, while paused, how far it had played.
        float startTime, pausedAt, oneShotEnd = float.NegativeInfinity;
        bool playing, paused;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public bool mute { get; set; }

        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled) return false;
                float now = Time.unscaledTime;
                if (now < oneShotEnd) return true;
                if (!playing || paused || clip == null) return false;
                return loop || now < startTime + clip.length;
            }
        }

        public void Play() => PlayDelayed(0f);

        public void PlayDelayed(float delay)
        {
            if (!isActiveAndEnabled) return;
            playing = true;
            paused = false;
            startTime = Time.unscaledTime + delay;
            Report("Play", clip);
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !isActiveAndEnabled) return;
            oneShotEnd = Mathf.Max(oneShotEnd, Time.unscaledTime + clip.length);
            Report("PlayOneShot", clip);
        }

        public void Pause()
        {
            if (!playing || paused) return;
            paused = true;
            pausedAt = Time.unscaledTime - startTime;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            startTime = Time.unscaledTime - pausedAt;
        }

        public void Stop()
        {
            if (isPlaying) Report("Stop", clip);
            playing = paused = false;
            oneShotEnd = float.NegativeInfinity;
        }

        static void Report(string what, AudioClip played)
        {
            if (played != null) EngineHost.Log.WriteLine("AudioSource." + what + " " + played.name);
        }
    }
}
