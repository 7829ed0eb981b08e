// Stand-in for the engine's audio: UnityEngine.AudioClip, AudioSource and UnityEngine.Audio.AudioMixer/AudioMixerGroup (engine not available here; nothing is heard, playback time runs on the frame loop).
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float _length;

        private AudioClip()
        {
        }

        public float length => _length;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, _length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
    }

    // A playing source counts its time in real (unscaled) seconds and stops at the clip's end unless it loops.
    public sealed class AudioSource : Behaviour
    {
        private static readonly List<AudioSource> _playing = new List<AudioSource>();
        private static bool _hooked;

        private float _volume = 1f;
        [NonSerialized] private bool _isPlaying;
        [NonSerialized] private float _time;

        public AudioClip clip { get; set; }
        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public int priority { get; set; } = 128;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying => _isPlaying;

        public void Play()
        {
            if (clip is null || !isActiveAndEnabled)
            {
                return;
            }
            _time = 0f;
            _isPlaying = true;
            if (!_hooked)
            {
                _hooked = true;
                EngineLoop.FrameUpdate += Tick;
            }
            if (!_playing.Contains(this))
            {
                _playing.Add(this);
            }
        }

        public void Stop()
        {
            _isPlaying = false;
            _time = 0f;
            _playing.Remove(this);
        }

        private static void Tick()
        {
            foreach (var source in _playing.ToArray())
            {
                if (source._destroyed || !source.isActiveAndEnabled || source.clip is null)
                {
                    source.Stop();
                    continue;
                }
                source._time += Time.unscaledDeltaTime * Math.Abs(source.pitch);
                var length = source.clip.length;
                if (source._time < length)
                {
                    continue;
                }
                if (source.loop)
                {
                    source._time = length > 0f ? source._time % length : 0f;
                }
                else
                {
                    source.Stop();
                }
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private Dictionary<string, float> _values = new Dictionary<string, float>();

        /// <summary>
        /// Stores any name and always returns true, while the engine returns false when the mixer
        /// exposes no parameter of that name.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            _values[name] = value;
            return true;
        }
    }

    public class AudioMixerGroup : Object
    {
    }
}
