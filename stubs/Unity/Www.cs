// Stands in for the Unity engine (UnityEngine): WWW over HttpClient and file reads, and the asset and
// component types the scripts hold (textures, sprites, fonts, audio, canvases). A plain stand-in: it
// renders and plays nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// Loads a URL on a background task: http(s) through HttpClient (POST when post data is given),
	/// file:// from disk; any other scheme ends with an error. A coroutine yielding it resumes when done.
	/// </summary>
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient();

		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		readonly Dictionary<string, string> headers = new Dictionary<string, string>();
		volatile bool done;
		volatile float loaded;
		string failure;
		byte[] data = new byte[0];

		public readonly string url;

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData) : this(url, postData, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			Task.Run(() => Load(postData, headers));
		}

		public bool isDone { get { return done; } }
		public float progress { get { return done ? 1f : loaded; } }
		public string error { get { return done ? failure : null; } }
		public byte[] bytes { get { return done ? data : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'); } }
		public Dictionary<string, string> responseHeaders { get { return done ? headers : new Dictionary<string, string>(); } }
		/// <summary>
		/// Unity decodes the downloaded image into pixels; this stub only wraps the raw downloaded
		/// bytes in a Texture2D.
		/// </summary>
		public Texture2D textureNonReadable { get { return new Texture2D(bytes); } }
		public override bool keepWaiting { get { return !done; } }

		public void Dispose()
		{
			cancel.Cancel();
		}

		async Task Load(byte[] postData, Dictionary<string, string> requestHeaders)
		{
			try {
				Uri uri;
				if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
					failure = "Malformed URL: " + url;
				else if (uri.IsFile) {
					if (File.Exists(uri.LocalPath))
						data = await File.ReadAllBytesAsync(uri.LocalPath, cancel.Token);
					else
						failure = "Couldn't open file " + uri.LocalPath;
				} else if (uri.Scheme == "http" || uri.Scheme == "https") {
					await Request(uri, postData, requestHeaders);
				} else {
					failure = "Unsupported URL scheme: " + uri.Scheme;
				}
			} catch (Exception e) {
				failure = string.IsNullOrEmpty(e.Message) ? e.GetType().Name : e.Message;
			} finally {
				done = true;
			}
		}

		async Task Request(Uri uri, byte[] postData, Dictionary<string, string> requestHeaders)
		{
			using (var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri)) {
				if (postData != null)
					request.Content = new ByteArrayContent(postData);
				if (requestHeaders != null) {
					foreach (var pair in requestHeaders)
						if (!request.Headers.TryAddWithoutValidation(pair.Key, pair.Value) && request.Content != null) {
							request.Content.Headers.Remove(pair.Key);
							request.Content.Headers.TryAddWithoutValidation(pair.Key, pair.Value);
						}
				}
				if (request.Content != null && request.Content.Headers.ContentType == null)
					request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");

				using (var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token)) {
					headers["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
					foreach (var pair in response.Headers)
						headers[pair.Key.ToUpperInvariant()] = string.Join(", ", pair.Value);
					foreach (var pair in response.Content.Headers)
						headers[pair.Key.ToUpperInvariant()] = string.Join(", ", pair.Value);

					long? total = response.Content.Headers.ContentLength;
					var memory = new MemoryStream();
					using (var stream = await response.Content.ReadAsStreamAsync(cancel.Token)) {
						var buffer = new byte[65536];
						int read;
						while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, cancel.Token)) > 0) {
							memory.Write(buffer, 0, read);
							if (total > 0)
								loaded = (float)memory.Length / total.Value;
						}
					}
					data = memory.ToArray();
					if (!response.IsSuccessStatusCode)
						failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
		}
	}

	public class Texture : Object { }

	/// <summary>A texture that only keeps the bytes it was loaded from.</summary>
	public class Texture2D : Texture
	{
		readonly byte[] data;

		public Texture2D(byte[] data) { this.data = data; }

		/// <summary>
		/// In this stub this gives back the bytes the texture was built from, such as the file's
		/// encoded bytes; Unity returns decoded pixel data.
		/// </summary>
		public byte[] GetRawTextureData()
		{
			return data;
		}
	}

	public class Sprite : Object { }

	public class Font : Object
	{
		public Font() { }
		public Font(string name) { this.name = name; }
	}

	public class AudioClip : Object
	{
		/// <summary>Length in seconds (set by whoever creates the clip).</summary>
		public float length;
	}

	/// <summary>Plays nothing; keeps the state the scripts read (clip, volume, loop, isPlaying).</summary>
	public class AudioSource : Behaviour
	{
		float startTime;
		bool playing;

		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public bool playOnAwake = true;

		public bool isPlaying {
			get { return playing && clip != null && (loop || Time.time - startTime < clip.length); }
		}

		public void Play()
		{
			playing = true;
			startTime = Time.time;
		}

		public void Stop()
		{
			playing = false;
		}

		/// <summary>
		/// Plays nothing and ignores both arguments; unlike Play, it does not change isPlaying.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
		{
		}
	}

	public class Canvas : Behaviour { }

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true;
	}
}
