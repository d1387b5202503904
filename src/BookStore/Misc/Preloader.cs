/*
 * Pulses a row of dot images as a looping loading animation. Each dot's opacity and size follow a
 * cosine wave shifted by the dot's place in the row. Enabling the object starts the loop and
 * disabling it stops the loop.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BookStore.Misc
{
    public class Preloader : MonoBehaviour
    {
        public Image[] dots;

        public float animationTime = 1f;

        [Range(0f, 1f)]
        public float minAlpha;
        [Range(0f, 1f)]
        public float maxAplha = 1f;

        Tween.Base animationTween;

        void OnEnable()
        {
            // Stop any loop left over from an earlier enable, so two loops never drive the dots at
            // once.
            if (animationTween != null)
            {
                animationTween.Stop();
            }

            animationTween = Tween.Value(animationTime, 0f).OnUpdate(f=>
            {
                for (int i = 0; i < dots.Length; i++)
                {
                    // Dot i is offset by i/dots.Length of a cycle. With 4 dots at f = 0, dot 0
                    // gets cos(0) → 1, dot 1 gets cos(π/2) → 0.5, and dot 2 gets cos(π) → 0.
                    float alpha = Mathf.Cos((f + ((float)i / dots.Length)) * Mathf.PI * 2f) / 2f + 0.5f;

                    var color = dots[i].color;
                    // The wave value in 0..1 is mapped linearly onto the range minAlpha..maxAplha.
                    color.a = alpha * (maxAplha - minAlpha) + minAlpha;
                    dots[i].color = color;

                    // Scale runs from 0.5 when the wave is at 0 up to 1.25 when it is at 1.
                    var scale = alpha * 0.75f + 0.5f;
                    dots[i].transform.localScale = new Vector3(scale, scale, 1f);
                }
            }).Loop.Start();
        }

        void OnDisable()
        {   
            Debug.Log(123);
            if (animationTween != null)
            {
                animationTween.Stop();
                animationTween = null;
            }
        }
    }
}
