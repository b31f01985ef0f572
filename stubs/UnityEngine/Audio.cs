// Plain stand-in for the Unity engine (not Unity's code): audio sources, clips and mixers, as state only.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        float lengthValue;
        int channelsValue = 1;
        int frequencyValue = 44100;

        internal AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            var clip = new AudioClip();
            clip.name = name;
            clip.channelsValue = channels;
            clip.frequencyValue = frequency;
            clip.lengthValue = frequency > 0 ? (float)lengthSamples / frequency : 0f;
            return clip;
        }

        public float length { get { return lengthValue; } }
        public int channels { get { return channelsValue; } }
        public int frequency { get { return frequencyValue; } }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;

        bool playing;
        bool paused;
        float startedAt;
        float pausedAt;

        // Host: the clips passed to PlayOneShot, in order.
        public List<AudioClip> oneShots = new List<AudioClip>();

        static float Now { get { return Time.realtimeSinceStartup; } }

        float Elapsed { get { return ((paused ? pausedAt : Now) - startedAt) * pitch; } }

        // Playing from Play until the clip's end (or Stop), unless looping.
        public bool isPlaying
        {
            get
            {
                if (!playing || paused) return false;
                if (loop) return true;
                return clip != null && Elapsed < clip.length;
            }
        }

        public float time
        {
            get
            {
                if (!playing || clip == null || clip.length <= 0f) return 0f;
                float t = Elapsed;
                return loop ? t % clip.length : Mathf.Min(t, clip.length);
            }
            set { startedAt = (paused ? pausedAt : Now) - value / (pitch != 0f ? pitch : 1f); }
        }

        public void Play() { playing = true; paused = false; startedAt = Now; }
        /// <summary>
        /// The delay is ignored and playback starts at once, whereas Unity waits that many samples
        /// first.
        /// </summary>
        public void Play(ulong delay) { Play(); }
        public void Stop() { playing = false; paused = false; }
        public void Pause() { if (playing && !paused) { paused = true; pausedAt = Now; } }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        /// <summary>
        /// Only the clip is recorded; volumeScale is ignored, whereas Unity scales the one-shot's
        /// loudness by it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) { oneShots.Add(clip); }

    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        Dictionary<string, float> parameters = new Dictionary<string, float>();

        internal AudioMixer() { }

        /// <summary>
        /// Any name is stored and true is returned, whereas Unity returns false for a parameter the
        /// mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return parameters.TryGetValue(name, out value); }
    }
}
