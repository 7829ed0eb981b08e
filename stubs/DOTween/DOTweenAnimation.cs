// Stand-in for DOTween's DOTweenAnimation component: plays the tween set up on it in the editor (library not available here).
// No object here sets one up, so DOPlay has nothing to play.
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
        public void DOPlay()
        {
        }
    }
}
