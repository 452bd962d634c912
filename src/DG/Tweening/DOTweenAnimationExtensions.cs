using UnityEngine;

namespace DG.Tweening
{
    public static class DOTweenAnimationExtensions
    {
        /// <summary>
        /// True when the component is a T or derives from it, and false on null.
        /// </summary>
        public static bool IsSameOrSubclassOf<T>(this Component t)
        {
            return t is T;
        }

        /// <summary>
        /// Tweens the drawn size of a sliced or tiled sprite.
        /// </summary>
        public static Tweener DOSize(this SpriteRenderer target, Vector2 endValue, float duration)
        {
            return DOTween.To(() => target.size, x => target.size = x, endValue, duration).SetTarget(target);
        }

        /// <summary>
        /// Jumps the anchored position numJumps times in place (moving endX sideways), each jump
        /// heightDecay times the height of the one before.
        /// </summary>
        public static Tweener DOAnchorJump(this RectTransform target, float endX, float jumpPower, int numJumps, float duration, float heightDecay)
        {
            Vector2 start = target.anchoredPosition;
            return DOTween.To(f =>
            {
                int jump = Mathf.Min(numJumps - 1, (int)(f * numJumps));
                float height = jumpPower * Mathf.Pow(heightDecay, jump) * Mathf.Abs(Mathf.Sin(Mathf.PI * numJumps * f));
                target.anchoredPosition = new Vector2(start.x + endX * f, start.y + height);
            }, 0f, 1f, duration).SetTarget(target);
        }

        /// <summary>
        /// Punches the size and returns to the start size, vibrating vibrato times with the swing
        /// dying out (elasticity 0 only pushes outwards).
        /// </summary>
        public static Tweener DOPunchSizeDelta(this RectTransform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Vector2 start = target.sizeDelta;
            return DOTween.To(f =>
            {
                float swing = Mathf.Sin(Mathf.PI * vibrato * f);
                if (swing < 0)
                {
                    swing *= elasticity;
                }
                target.sizeDelta = start + (Vector2)punch * swing * (1 - f);
            }, 0f, 1f, duration).SetTarget(target);
        }
    }
}
