using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Backend;
using BookStore;
using BookStore.Single;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Builds the app from the example's scenes against the backend stand-in, with a data folder of
	/// its own, and drives it frame by frame as the host does.
	/// </summary>
	public abstract class AppTest : IDisposable
	{
		protected static readonly BackendServer backend = StartBackend();
		protected readonly string dataDir = Path.Combine(Path.GetTempPath(), "storybook-test-" + Guid.NewGuid().ToString("N"));

		static BackendServer StartBackend()
		{
			var server = new BackendServer();
			server.Start();
			return server;
		}

		protected AppTest()
		{
			UnityHost.Reset();
			NewProcess();
			backend.AcceptReceipts = false;
			I2.Loc.LocalizationManager.CurrentLanguage = "English";
			AppMetrica.reported.Clear();
		}

		/// <summary>Drops the statics a new process would not have: static events and the loaded stores.</summary>
		static void NewProcess()
		{
			const BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
			foreach (var type in new[] { typeof(ScenesManager), typeof(I2.Loc.LocalizationManager) })
				foreach (var field in type.GetFields(flags))
					if (typeof(Delegate).IsAssignableFrom(field.FieldType))
						field.SetValue(null, null);
			typeof(Prefs).GetField("loadedPath", flags).SetValue(null, null);
		}

		public void Dispose()
		{
			UnityHost.Reset();
			try { Directory.Delete(dataDir, true); } catch (IOException) { }
		}

		protected static SingleStore Store { get { return SingleStore.instance; } }
		protected static UserPreferences User { get { return UserPreferences.instance; } }

		/// <summary>Starts the app at scene 0 and runs until the book is in the player.</summary>
		protected void StartApp()
		{
			Example.Program.Start(backend.Url, dataDir);
			Assert.True(UnityHost.RunUntil(() => SingleStore.instance != null && Store.data != null && Store.data.languages != null
				&& Store.player.GetCurrentScene() != null && !Store.loadingScreen.gameObject.activeSelf, 20f), "the store did not start");
		}

		/// <summary>A second start on the same data folder, as a later session.</summary>
		protected void Restart()
		{
			UnityHost.Quit();
			UnityHost.Reset();
			NewProcess();
			StartApp();
		}

		protected static void Run(float seconds) { UnityHost.Run(seconds); }

		protected static bool Until(Func<bool> condition, float seconds = 10f) { return UnityHost.RunUntil(condition, seconds); }

		protected static GameObject Find(string name) { return GameObject.Find(name); }

		protected static void Send(string objectName, string method, object arg = null)
		{
			var go = GameObject.Find(objectName);
			Assert.True(go != null, objectName + " is not active");
			go.SendMessage(method, arg);
			UnityHost.Step();
		}

		/// <summary>The host's press command: a pointer click on an active object.</summary>
		protected static void Press(string objectName) { Host("press " + objectName); }

		/// <summary>The host's slide command: sets an active object's slider.</summary>
		protected static void Slide(string objectName, string value) { Host("slide " + objectName + " " + value); }

		static void Host(string command)
		{
			Assert.True(Find(command.Split(' ')[1]) != null, command + ": not active");
			Example.Program.Execute(command);
		}

		protected static string[] Reported() { return AppMetrica.reported.Select(e => e.Key).ToArray(); }

		/// <summary>The queued analytics events, oldest first.</summary>
		protected static Hashtable[] Events()
		{
			return User.prefsToSync.GetData().Values.Cast<Hashtable>().OrderBy(e => Convert.ToInt32(e["timestamp"])).ThenBy(e => Convert.ToInt32(e["eventIndex"])).ToArray();
		}

		protected static string[] EventNames() { return Events().Select(e => (string)e["event"]).ToArray(); }

		/// <summary>Reads the gate's question and presses its digits (or wrong ones).</summary>
		protected static void AnswerGate(bool right = true)
		{
			Assert.True(Until(() => Store.parentsGatePopup.gameObject.activeSelf && Store.parentsGatePopup.questionText.text.Length > 0, 3f), "the gate did not show");
			var digits = GateDigits();
			foreach (var digit in digits)
				Send("ParentsGatePopup", "PressedNumber", right ? digit : (digit + 1) % 10);
			Run(0.8f);
		}

		protected static int[] GateDigits()
		{
			string[] words = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine" };
			return Store.parentsGatePopup.questionText.text.Split(new[] { ", " }, StringSplitOptions.None)
				.Select(w => Array.IndexOf(words, System.Text.RegularExpressions.Regex.Replace(w, "<[^>]+>", ""))).ToArray();
		}
	}
}
