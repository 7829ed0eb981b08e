/*
 * On Start, plays the music chosen in the inspector through the AudioManager singleton.
 */
using Audio;
using UnityEngine;

namespace Unibill.Demo
{
    public class MusicStarter : MonoBehaviour
    {
        [SerializeField]
        private Music m_musicType;

        private void Start()
        {
            AudioManager.Instance.PlayMusic(m_musicType, false, true);
        }
    }
}
