/*
 * Animates a slider and a percent label toward a progress value. The slider never drops below
 * showMinProgress, while the label shows the floored true value: progress 0.05 reads 5% with the
 * slider at 0.1.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

namespace BookStore.Misc {
	public class ProgressBar : MonoBehaviour {
		public Slider progressSlider;
		public Text progressText;
		public float showMinProgress = 0.1f;

		private float progress = 0f;

		public void SetProgress(float to, Action onComplete = null, float time = 0.5f)
		{
			Tween.Stop(this);

			Tween.Value(time, 0f)
				.From(progress)
				.To(to)
				.OnUpdate(delegate (float f) {
					progress = f;
					progressText.text = Mathf.FloorToInt(progress * 100f) + "%";
					progressSlider.value = Mathf.Max(showMinProgress, progress);
				})
				.OnComplete(onComplete)
				.Target(this)
				.Start();
		}
	}
}
