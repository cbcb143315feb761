// Stand-in for DOTween (namespace DG.Tweening): the two shortcuts the game calls, moving the value
// from where it is to the end value over the duration, in game time, in the engine stand-in's frame
// loop. Not DOTween's code.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static void DOFieldOfView(this Camera target, float endValue, float duration)
        {
            float start = target.fieldOfView;
            Engine.Tween(duration, t => target.fieldOfView = Mathf.Lerp(start, endValue, t));
        }

        public static void DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            Quaternion start = target.localRotation, end = Quaternion.Euler(endValue);
            Engine.Tween(duration, t => target.localRotation = Quaternion.Lerp(start, end, t));
        }
    }
}
