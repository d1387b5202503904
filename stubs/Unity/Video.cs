// Stands in for the Unity engine's video player and scene manager (UnityEngine.Video,
// UnityEngine.SceneManagement). A plain stand-in: it renders and plays nothing; a clip "plays" for
// its length in game time.

namespace UnityEngine.Video
{
	public class VideoClip : Object
	{
		/// <summary>Length in seconds (set by whoever creates the clip).</summary>
		public double length;

		public VideoClip() { }
		public VideoClip(double length) { this.length = length; }
	}

	public class VideoPlayer : Behaviour
	{
		int prepareFrame = -1;
		float playTime;
		bool playing;

		public VideoClip clip;

		/// <summary>True on a frame after Prepare.</summary>
		public bool isPrepared { get { return prepareFrame >= 0 && Time.frameCount > prepareFrame; } }

		/// <summary>True while less game time than the clip's length has passed since Play.</summary>
		public bool isPlaying { get { return playing && clip != null && Time.time - playTime < clip.length; } }

		public void Prepare()
		{
			if (prepareFrame < 0)
				prepareFrame = Time.frameCount;
		}

		public void Play()
		{
			Prepare();
			playing = true;
			playTime = Time.time;
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public int buildIndex { get; internal set; }
	}

	public static class SceneManager
	{
		/// <summary>Loads the scene registered with UnityHost.RegisterScene at the end of the frame.</summary>
		public static void LoadScene(int sceneBuildIndex)
		{
			UnityHost.pendingScene = sceneBuildIndex;
		}

		public static Scene GetActiveScene()
		{
			return new Scene { buildIndex = UnityHost.activeScene };
		}
	}
}
