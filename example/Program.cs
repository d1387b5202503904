// The host's part: starts the backend stand-in (unless --server URL is given), points the engine
// stand-in's data paths at --data DIR, loads scene 0 and runs the frame loop in real time, reading
// one host command a line from standard input between frames.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Example
{
	public static class Program
	{
		/// <summary>
		/// Flags are read in pairs, and a trailing flag with no value is ignored. An unknown word
		/// advances the index by only one, so the word after it is then checked as a flag.
		/// </summary>
		public static int Main(string[] args)
		{
			string server = null;
			string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".storybook-example");
			for (int i = 0; i + 1 < args.Length; i++) {
				if (args[i] == "--server") server = args[++i];
				else if (args[i] == "--data") data = args[++i];
				else if (args[i] == "--seed") UnityEngine.Random.InitState(int.Parse(args[++i]));
				else if (args[i] == "--platform") Application.platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), args[++i]);
			}

			Backend.BackendServer backend = null;
			// Without --server, a backend is started that keeps its accounts file in the data
			// folder, and its Url is used instead.
			if (server == null) {
				backend = new Backend.BackendServer(null, Path.Combine(data, "backend-accounts.json"));
				backend.Start();
				server = backend.Url;
			}
			Console.WriteLine("Backend: " + server);

			Start(server, data);
			// The reader thread is a background thread, so it cannot keep the process alive. It
			// marks the queue complete when standard input ends.
			var lines = new BlockingCollection<string>();
			new Thread(() => {
				string line;
				while ((line = Console.ReadLine()) != null)
					lines.Add(line);
				lines.CompleteAdding();
			}) { IsBackground = true }.Start();

			// Each pass runs one queued command, or advances UnityHost by 0.02 when no input is
			// waiting. Once input has ended and the queue is drained, it quits, and quitRequested
			// ends the loop.
			while (!UnityHost.quitRequested) {
				string line;
				if (lines.TryTake(out line))
					Execute(line);
				else if (lines.IsCompleted)
					UnityHost.Quit();
				else
					UnityHost.Run(0.02f);
			}

			if (backend != null)
				backend.Stop();
			return 0;
		}

		/// <summary>Sets the data paths, registers the scenes and loads scene 0.</summary>
		public static void Start(string server, string data)
		{
			Application.persistentDataPath = data;
			Application.temporaryCachePath = Path.Combine(data, "cache");
			Application.dataPath = AppContext.BaseDirectory;
			Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
			// The data folder is created before the scenes are registered and scene 0 is loaded.
			Directory.CreateDirectory(data);
			AppScenes.Register(server);
			UnityHost.LoadScene(0);
		}

		public static void Execute(string line)
		{
			// The line splits into at most four words, so a send argument keeps its spaces: "send
			// Store Show a b" passes "a b".
			string[] parts = line.Trim().Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0)
				return;
			switch (parts[0]) {
			case "wait":
				UnityHost.Run(float.Parse(parts[1], CultureInfo.InvariantCulture));
				break;
			case "send":
			case "press":
			case "slide":
				// GameObject.Find only finds active objects, hence the message wording.
				var go = GameObject.Find(parts[1]);
				if (go == null)
					Console.WriteLine("No active object " + parts[1]);
				else if (parts[0] == "press")
					UnityHost.Click(go);
				else if (parts[0] == "slide")
					go.GetComponent<UnityEngine.UI.Slider>().value = float.Parse(parts[2], CultureInfo.InvariantCulture);
				else
					go.SendMessage(parts[2], parts.Length > 3 ? ParseArg(parts[3]) : null);
				break;
			case "key":
				UnityHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), parts[1], true));
				break;
			case "pause":
			case "resume":
				UnityHost.Pause(parts[0] == "pause");
				break;
			case "offline":
			case "online":
				Application.internetReachability = parts[0] == "offline" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
				break;
			case "screen":
				foreach (var shown in UnityHost.gameObjects) {
					if (!shown.activeInHierarchy || shown.hideFlags != HideFlags.None) continue;
					var text = shown.GetComponent<UnityEngine.UI.Text>();
					Console.WriteLine("screen: " + shown.name + (text != null && !string.IsNullOrEmpty(text.text) ? " \"" + text.text + "\"" : ""));
				}
				break;
			case "quit":
				UnityHost.Quit();
				break;
			default:
				Console.WriteLine("Unknown command: " + line);
				break;
			}
			// Every command, including an unknown one, is followed by one Step; an empty line
			// returns before reaching it.
			UnityHost.Step();
		}

		/// <summary>
		/// Types are tried in order: "3" gives int 3, "3.5" gives float 3.5, "true" gives bool, and
		/// anything else stays a string.
		/// </summary>
		static object ParseArg(string arg)
		{
			int i;
			float f;
			bool b;
			if (int.TryParse(arg, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
			if (float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return f;
			if (bool.TryParse(arg, out b)) return b;
			return arg;
		}
	}
}
