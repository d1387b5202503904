/*
 * Animates a set of dot images with one of three command objects, chosen by animationType.
 * DotsAnimator builds all three commands in Awake, runs the selected one each time the component
 * is enabled and undoes all of them on disable, so re-enabling restarts the animation. Each
 * command keeps its own looping tween, which Undo stops.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DotsAnimations
{
    public abstract class AnimateDotsCommand
    {
        /// <summary>
        /// Set by Animate in subclasses; Undo stops and clears it.
        /// </summary>
        protected Tween.Base animationTween;
        protected Image[] dots;
        protected float animationTime = 1f;

        /// <summary>
        /// The ref is read only once: Animate keeps its tween in this command's copy, and Undo
        /// stops it.
        /// </summary>
        public AnimateDotsCommand(ref Tween.Base animationTween, Image[] dots, float animationTime = 1f)
        {
            this.animationTween = animationTween;
            this.dots = dots;
            this.animationTime = animationTime;
        }

        public virtual void Execute()
        {
            Animate();
        }

        public virtual void Undo()
        {
            if (animationTween != null)
            {
                animationTween.Stop();
                animationTween = null;
            }
        }

        public abstract void Animate();
    }

    public class DotsAnimator : MonoBehaviour
    {
        public enum AnimationType
        {
            Scale,
            Rotate,
            Alpha
        }

        public Image[] dots;
        public AnimationType animationType;
        public float animationTime = 1f;
        /// <summary>
        /// Both bounds reach the scale and fade commands only in Awake, so later changes don't
        /// affect commands already built.
        /// </summary>
        [Range(0, 1)] public float minAlpha = 0.25f;
        [Range(0, 1)] public float maxAplha = 0.75f;
        Tween.Base _animationTween;
        AnimateDotsCommand _rotateDots;
        AnimateDotsCommand _scaleDots;
        AnimateDotsCommand _fadeDots;

        /// <summary>
        /// Commands capture dots and timing once here, so changing those fields after Awake has no
        /// effect on them.
        /// </summary>
        void Awake()
        {
            _rotateDots = new RotateDots(ref _animationTween, dots, animationTime);
            _scaleDots = new ScaleDots(ref _animationTween, dots, animationTime, minAlpha, maxAplha);
            _fadeDots = new FadeDots(ref _animationTween, dots, animationTime, minAlpha, maxAplha);
        }

        void OnEnable()
        {
            // The commands keep their own tweens; this stop only affects a tween assigned elsewhere.
            if (_animationTween != null)
                _animationTween.Stop();

            switch (animationType)
            {
                case AnimationType.Rotate:
                    _rotateDots.Execute();
                    break;
                case AnimationType.Scale:
                    _scaleDots.Execute();
                    break;
                case AnimationType.Alpha:
                    _fadeDots.Execute();
                    break;
            }
        }

        /// <summary>
        /// Undoing all three is harmless for commands never executed, since the base Undo skips a
        /// null tween.
        /// </summary>
        void OnDisable()
        {
            _rotateDots.Undo();
            _scaleDots.Undo();
            _fadeDots.Undo();
            if (_animationTween != null)
            {
                _animationTween.Stop();
                _animationTween = null;
            }
        }
    }

    public class FadeDots : AnimateDotsCommand
    {
        readonly float _minAlpha;
        readonly float _maxAplha;

        public FadeDots(ref Tween.Base animationTween, Image[] dots, float animationTime = 1f, float minAlpha = 0f, float maxAplha = 1f)
            : base(ref animationTween, dots, animationTime)
        {
            _minAlpha = minAlpha;
            _maxAplha = maxAplha;
        }

        public override void Animate()
        {
            this.animationTween = Tween.Value(animationTime, 0f)
                .OnUpdate(f =>
                {
                    for (int i = 0; i < dots.Length; i++)
                    {
                        // Each dot follows a cosine wave with period 1 in f, shifted by i/n of a
                        // period, mapped from -1..1 to 0..1 and then to minAlpha..maxAlpha.
                        // Example with 4 dots at f = 0 and the animator's defaults: dot 0 gives
                        // cos 0 = 1, so alpha 0.75; dot 2 gives cos π = -1, so alpha 0.25.
                        float alpha = (Mathf.Cos(((f + (float)i / dots.Length) * Mathf.PI) * 2f) / 2f) + 0.5f;
                        Color color = dots[i].color;
                        color.a = alpha * (_maxAplha - _minAlpha) + _minAlpha;
                        dots[i].color = color;
                    }
                })
                .Loop
                .Start();
        }
    }

    public class RotateDots : AnimateDotsCommand
    {
        public RotateDots(ref Tween.Base animationTween, Image[] dots, float animationTime = 1f)
            : base(ref animationTween, dots, animationTime)
        {
        }

        public override void Animate()
        {
            this.animationTween = Tween.Value(animationTime, 0f)
                .From(0f)
                .To(360f)
                .OnUpdate(f =>
                {
                    for (int i = 0; i < dots.Length; i++)
                    {
                        // All dots share one angle, negated so it runs from 0 down to -360 each
                        // loop; linear easing keeps the speed constant across the loop seam.
                        dots[i].transform.localEulerAngles = new Vector3(0, 0, -f);
                    }
                })
                .Loop
                .Ease(Tween.Ease.linear)
                .Start();
        }
    }
}
