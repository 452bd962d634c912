using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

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

        /// <summary>
        /// Steps the image's sprite through the frames, evenly over the duration. The frames are
        /// copied when the tween is made, so the caller may reorder its list afterwards. Speed based,
        /// the duration is read as frames per second.
        /// </summary>
        public static Tweener DOSprite(this Image target, IList<Sprite> sprites, float duration)
        {
            return DOFrames(target, sprites, duration, x => target.sprite = x);
        }

        /// <summary>
        /// As DOSprite, but steps the override sprite, which is drawn over the image's own sprite.
        /// </summary>
        public static Tweener DOOverrideSprite(this Image target, IList<Sprite> sprites, float duration)
        {
            return DOFrames(target, sprites, duration, x => target.overrideSprite = x);
        }

        private static Tweener DOFrames(Image target, IList<Sprite> sprites, float duration, System.Action<Sprite> show)
        {
            var frames = sprites == null ? new List<Sprite>() : new List<Sprite>(sprites);
            int frame = 0;
            return DOTween.To(() => frame, x =>
            {
                frame = x;
                if (frames.Count > 0)
                {
                    show(frames[Mathf.Clamp(x, 0, frames.Count - 1)]);
                }
            }, frames.Count, duration).SetEase(Ease.Linear).SetTarget(target);
        }
    }
}
