// Stand-in for DOTween's audio module (DG.Tweening.DOTweenModuleAudio): fades an AudioSource's volume.
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTweenModuleAudio
    {
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
            => new TweenerCore<float>(target, () => target.volume, v => target.volume = v, endValue, duration, Lerp.Float);
    }
}
