/*
 * Checks three widgets: the splash picking its iOS video on iPhone, the assets manager writing
 * cached paths to prefs/assets.json on quit, and the progress bar and dots animator, built by hand
 * and timed against their animation durations.
 */
using System.IO;
using BookStore.Misc;
using DotsAnimations;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	/// <summary>The splash clip, the assets store on quit and the loading widgets.</summary>
	public class WidgetTests : AppTest
	{
		[Fact]
		public void SplashPlaysTheIosClipOnIPhone()
		{
			// Set before Start so the splash can choose the iOS clip.
			Application.platform = RuntimePlatform.IPhonePlayer;
			Example.Program.Start(backend.Url, dataDir);
			Assert.True(Until(() => Find("VideoPlayer") != null && Find("VideoPlayer").GetComponent<UnityEngine.Video.VideoPlayer>().isPlaying, 3f));
			var splash = Find("Splash").GetComponent<Splash>();
			Assert.Same(splash.iosSplashClip, splash.videoPlayer.clip);
		}

		[Fact]
		public void AssetsManagerSavesItsCacheVersionsOnQuit()
		{
			StartApp();
			Texture2D cover = null;
			Store.assetsManager.Load("/covers/second.jpg", 3, texture => cover = texture);
			Assert.True(Until(() => cover != null, 5f));
			// Only the assets manager hears the quit here: the other stores would save its store too.
			Send("AssetsManager", "OnApplicationQuit");
			Assert.Contains("/covers/second.jpg", File.ReadAllText(Path.Combine(dataDir, "prefs", "assets.json")));
		}

		[Fact]
		public void ProgressBarMovesAtOnceAndDotsStopWhenDisabled()
		{
			var go = new GameObject("ProgressBar");
			var bar = go.AddComponent<ProgressBar>();
			bar.progressSlider = go.AddComponent<Slider>();
			bar.progressText = go.AddComponent<Text>();
			bar.SetProgress(0.5f, null, 0.2f);
			Run(0.4f);
			// After 0.4 seconds the first 0.2-second move is done; 0.15 seconds into the second,
			// the bar must already be past 0.5.
			bar.SetProgress(1f, null, 0.2f);
			Run(0.15f);
			Assert.True(bar.progressSlider.value > 0.5f, "the bar waited before moving");

			var dotsObject = new GameObject("DotsAnimator");
			// Kept inactive until configured, then toggled on, off, on to exercise re-enabling.
			dotsObject.SetActive(false);
			var dots = dotsObject.AddComponent<DotsAnimator>();
			dots.dots = new[] { new GameObject("Dot").AddComponent<Image>() };
			dots.animationType = DotsAnimator.AnimationType.Scale;
			dotsObject.SetActive(true);
			dotsObject.SetActive(false);
			dotsObject.SetActive(true);
			Run(0.2f);
			dotsObject.SetActive(false);
			// Snapshot taken after disabling; the scale must not change over the next 0.3 seconds.
			var scale = dots.dots[0].transform.localScale;
			Run(0.3f);
			Assert.Equal(scale, dots.dots[0].transform.localScale);
		}
	}
}
