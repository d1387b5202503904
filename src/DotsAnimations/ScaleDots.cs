/*
 * Animate starts a looping tween and, on each update, sets every dot's alpha and scale from a
 * cosine of the tween value shifted by the dot's index, so the brightest, largest dot moves along
 * the row.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DotsAnimations
{
    /// <summary>
    /// Alpha and scale wave that travels across the dots, as in Preloader.
    /// </summary>
    public class ScaleDots : AnimateDotsCommand
    {
        readonly float _minAlpha;
        readonly float _maxAplha;

        public ScaleDots(ref Tween.Base animationTween, Image[] dots, float animationTime = 1f, float minAlpha = 0f, float maxAplha = 1f)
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
                        // Each dot is shifted by i/n of a cycle.
                        float alpha = Mathf.Cos((f + (float)i / dots.Length) * Mathf.PI * 2f) / 2f + 0.5f;
                        Color color = dots[i].color;
                        // The 0 to 1 wave is mapped onto the range from minimum to maximum alpha.
                        color.a = alpha * (_maxAplha - _minAlpha) + _minAlpha;
                        dots[i].color = color;

                        // Scale runs from 0.5 to 1.25.
                        float scale = alpha * 0.75f + 0.5f;
                        dots[i].transform.localScale = new Vector3(scale, scale, 1f);
                    }
                })
                .Loop
                .Start();
        }
    }
}
