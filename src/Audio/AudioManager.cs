/*
 * Plays sounds and music through a fixed pool of AudioSources made in Awake. Play takes the first
 * idle source, routes it to the mixer group of its channel and skips a clip asked for again within
 * 0.15 s. Music holds one pooled source in _musicSource and changes tracks by fading the volume
 * through coroutines. PlayMusic chooses the clip list from the Music value. Sound is switched on
 * and off through the master mixer's volume parameter.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace Audio
{
    public class AudioManager : BehaviourSingleton<AudioManager>
    {
        /// <summary>
        /// The size of the source pool. When every source is playing, Play returns null and the
        /// sound is skipped.
        /// </summary>
        [SerializeField]
        private int _sourceCount = 40;

        [SerializeField]
        private AudioMixer _masterMixer;

        /// <summary>
        /// This list is parallel to _mixerGroups: a channel's index here selects the group at the
        /// same index there. A channel missing from this list gives IndexOf -1, and indexing with
        /// it throws ArgumentOutOfRangeException.
        /// </summary>
        [SerializeField]
        private List<Channel> _mixerChannels = new List<Channel>();

        [SerializeField]
        private List<AudioSource> _sources = new List<AudioSource>();

        [SerializeField]
        private AudioSource _sourcePrefab;

        [SerializeField]
        private List<AudioMixerGroup> _mixerGroups = new List<AudioMixerGroup>();

        [SerializeField]
        private List<AudioClip> _musicMenu;
        
        [SerializeField]
        private List<AudioClip> _musicBattle;

        [SerializeField]
        private List<AudioClip> _musicVictory;

        [SerializeField]
        private List<AudioClip> _musicDefeat;

        /// <summary>
        /// Because this starts at Battle, a call to PlayMusic(Music.Battle) without force is
        /// skipped until another music type has been played.
        /// </summary>
        private Music _currentMusic = Music.Battle;
        /// <summary>
        /// Recorded even when PlayMusic returns early, so StartMusicPlayback can force that type to
        /// play again later.
        /// </summary>
        private Music _lastMusicType;

        [SerializeField]
        private AudioClip _buttonAudioClip;

        [SerializeField]
        private AudioClip _buttonInvalidAudioClip;

        [SerializeField]
        private AudioClip _modulePlaced;

        [SerializeField]
        private AudioClip _moduleDragSound;

        [SerializeField]
        private AudioClip _textClip;

        [SerializeField]
        private AudioClip _showPopupClip;

        [SerializeField]
        private AudioClip _hidePopupClip;

        private AudioSource _musicSource;

        /// <summary>
        /// Keyed by clip instance ID. The value is the earliest realtime at which that clip may
        /// start again.
        /// </summary>
        private readonly Dictionary<int, float> _clipPlayTimes = new Dictionary<int, float>();

        private float _debugLogTimer;

        private int _debugCounter;

        private const float DelayBetweenClips = 0.15f;

        protected override void Awake()
        {
            base.Awake();

            var thisTransform = GetComponent<Transform>();

            // Sources are created under this object and named with two digits, e.g. i = 7 gives
            // "Source#07".
            for (int i = 0; i < _sourceCount; i++)
            {
                var source = Instantiate(_sourcePrefab, thisTransform);
                source.name = $"Source#{i:D2}";
                _sources.Add(source);
            }

            // Applies the stored sound setting at startup.
            SetSoundEnabled(Settings.SoundEnabled);
        }

        /// <summary>
        /// _musicSource is cleared at once, so the next PlayMusic takes a fresh source while the
        /// old one fades out. The fade lasts about one second, because the volume drops by
        /// deltaTime each frame.
        /// </summary>
        internal void StopMusic()
        {
            if (_musicSource != null)
            {
                StartCoroutine(FadeMusicOut(_musicSource));
                _musicSource = null;
            }
        }

        internal void PlayMusic(Music music, bool force = false, bool loop = true)
        {
            _lastMusicType = music;
            
            // With force set, the same music type is started again.
            if (music == _currentMusic && !force)
            {
                return;
            }

            _currentMusic = music;

            List<AudioClip> clips;

            switch (music)
            {
                case Music.Menu:
                    clips = _musicMenu;
                    break;

                case Music.Battle:
                    clips = _musicBattle;
                    break;

                case Music.BattleVictory:
                    clips = _musicVictory;
                    break;

                case Music.BattleDefeat:
                    clips = _musicDefeat;
                    break;

                // An unknown music value gets an empty clip list.
                default:
                    clips = new List<AudioClip>();
                    break;
            }

            StartCoroutine(FadeMusicIn(clips, loop));
        }

        /// <summary>
        /// An existing music source is faded down, given a new clip and restarted at zero volume.
        /// Without one, a source is requested from the pool, retrying each frame while Play returns
        /// null. The volume then rises by deltaTime per frame, so the fade-in takes about one
        /// second.
        /// </summary>
        private IEnumerator FadeMusicIn(List<AudioClip> clips, bool loop)
        {
            if (_musicSource != null)
            {
                // The null check repeats each frame because StopMusic or StopMusicPlayback can
                // release the source during the fade.
                while (_musicSource != null && _musicSource.volume > 0)
                {
                    _musicSource.volume -= Time.deltaTime;
                    yield return null;
                }
            }

            if (_musicSource != null)
            {
                _musicSource.clip = clips.GetRandomItem();
                _musicSource.Play();
                _musicSource.volume = 0f;
                _musicSource.loop = loop;
            }

            // Play returns null when this clip is still throttled or every pooled source is busy,
            // so the loop waits a frame and tries again.
            while (_musicSource == null)
            {
                _musicSource = Play(Channel.Music, clips);
                if (_musicSource == null)
                {
                    yield return null;
                    continue;
                }
                _musicSource.priority = GetChannelPriority(Channel.Music);
                _musicSource.volume = 0f;
                _musicSource.loop = loop;
                yield return null;
            }

            while (_musicSource != null)
            {
                _musicSource.volume += Time.deltaTime;

                if (_musicSource.volume >= 1f)
                {
                    break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// In Unity an AudioSource priority of 0 is the most important. Music and UI are therefore
        /// kept over effects, and impacts at 255 are the first to be dropped.
        /// </summary>
        private int GetChannelPriority(Channel channel)
        {
            switch (channel)
            {
                case Channel.Music:
                    return 0;
                
                case Channel.UI:
                    return 0;

                case Channel.SoundEffectsExplosion:
                    return 128;

                case Channel.SoundEffectsImpact:
                    return 255;
                
                default:
                    return 128;
            }
        }

        /// <summary>
        /// Stops the source once volume reaches zero; StopMusic has already released it from _musicSource.
        /// </summary>
        private IEnumerator FadeMusicOut(AudioSource source)
        {
            while (true)
            {
                source.volume -= Time.deltaTime;

                if (source.volume <= 0f)
                {
                    source.Stop();
                    break;
                }
                
                yield return null;
            }
        }

        /// <summary>
        /// The result is null when the clip is null, was started within the last 0.15 s, or no
        /// source is idle.
        /// </summary>
        internal AudioSource Play(Channel channel, AudioClip clip, float pitchChange = 0)
        {
            if (clip == null)
            {
                return null;
            }
            
            var key = clip.GetInstanceID();
            
            // Example: a clip started at t = 10.00 is blocked until 10.15, so a request at 10.10
            // returns null.
            if (_clipPlayTimes.ContainsKey(key) && _clipPlayTimes[key] > Time.realtimeSinceStartup)
            {
                return null;
            }

            // The time is recorded before the source search, so a request that finds no idle
            // source still blocks the clip for 0.15 s.
            _clipPlayTimes[key] = Time.realtimeSinceStartup + DelayBetweenClips;
            
            // Every setting is written again because a pooled source keeps the loop, volume and
            // pitch left by its previous use, such as music or looping text.
            for (int i = 0; i < _sources.Count; i++)
            {
                var source = _sources[i];
                
                if (!source.isPlaying)
                {
                    source.clip = clip;
                    source.outputAudioMixerGroup = _mixerGroups[_mixerChannels.IndexOf(channel)];
                    source.loop = false;
                    source.volume = 1f;
                    source.pitch = 1f + pitchChange;
                    source.priority = GetChannelPriority(channel);
                    source.Play();

                    return source;
                }
            }
            
            return null;
        }

        /// <summary>
        /// An empty list returns null without touching the throttle.
        /// </summary>
        internal AudioSource Play(Channel channel, List<AudioClip> clips, float pitchChange = 0)
        {
            if (clips.Count <= 0)
            {
                return null;
            }

            var randomClip = clips.GetRandomItem();

            return Play(channel, randomClip, pitchChange);
        }

        internal void StartMusicPlayback()
        {
            PlayMusic(_lastMusicType, true);
        }
        
        /// <summary>
        /// Stops the music without a fade. The source is released only when it was actually
        /// playing.
        /// </summary>
        internal void StopMusicPlayback()
        {
            if (_musicSource != null)
            {
                if (_musicSource.isPlaying)
                {
                    _musicSource.Stop();
                    _musicSource = null;
                }
            }
        }

        internal void SetSoundEnabled(bool isEnabled)
        {
            // The mixer value is in decibels: 0 dB is full level and -80 dB is effectively silent.
            _masterMixer.SetFloat("masterVolume", isEnabled ? 0.0f : -80f);
        }

        internal void PlayButton()
        {
            Play(Channel.UI, _buttonAudioClip);
        }

        internal void PlayButtonInvalid()
        {
            Play(Channel.UI, _buttonInvalidAudioClip);
        }
        
        internal void PlayModulePlaceSound()
        {
            Play(Channel.UI, _modulePlaced);
        }

        internal void PlayModuleDragSound()
        {
            Play(Channel.UI, _moduleDragSound);
        }

        /// <summary>
        /// loop is set after Play, because Play always resets loop to false. The result is null
        /// when the clip is throttled or the pool is busy.
        /// </summary>
        internal AudioSource PlayText(bool loop)
        {
         var  source = Play(Channel.UI, _textClip);
            if (loop && source != null)
            {
                source.loop = true;
            }

            return source;
        }

        internal AudioSource PlayPopupShow()
        {
            return Play(Channel.UI, _showPopupClip);
        }

        internal AudioSource PlayPopupHide()
        {
            return Play(Channel.UI, _hidePopupClip);
        }
    }
}
