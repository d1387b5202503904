/*
 * Loads the store catalog file, cached images and book archives for a Unity scene. LoadData
 * fetches a remote timestamp and downloads the catalog only when it differs from the stored one,
 * otherwise falling back to the saved copy or the bundled streaming copy. Images go through
 * LoadWWW, which tries a versioned cache entry, then streaming assets, then the server. Book
 * archives are fetched in ranged chunks appended to a partial zip so they can resume, then
 * unzipped on a worker thread into a temporary folder. The prefs store, the download counter and
 * the request throttle are shared by all of these, and Awake runs Initialize before any of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BookStore.Misc;
using BookStore.Single;
using BookStore.Structure;
using UnityEngine;

namespace BookStore
{
	public class AssetsManager: MonoBehaviour
	{
		/// <summary>
		/// DownloadBook refuses with QUEUE_IS_FULL once DownloadsInProgress reaches this value.
		/// </summary>
		const int SIMULTANEOUS_DOWNLOADS_COUNT = 10;

		public static AssetsManager instance;

		[Tooltip("In milliseconds")]
		public int timeout = 60;
		[Tooltip("Repeates on failed")]
		public int repeatesOnFailed = 3;
		public string timeServiceUrl = "https://time-service.example";

		/// <summary>
		/// Set when DownloadBook starts and cleared on success, failure or cancel.
		/// </summary>
		public Book            downloadingBook;

		string                 url;
		string                 streamingPath;
		string                 cachePath;
		string                 dataPath;

		Prefs.Data             prefs;

        public enum Error
        {
			INVALID_CONNECTION,
			QUEUE_IS_FULL
		}

        int _downloadsInProgress;
		/// <summary>
		/// The setter stores the magnitude of the value and keeps the screen awake while it is
		/// above zero. Assigning the current value does nothing.
		/// </summary>
		public int DownloadsInProgress {
			get {
				return _downloadsInProgress;
			}
			set {
				if (_downloadsInProgress != value) {
					_downloadsInProgress = Mathf.Abs (value);
					Screen.sleepTimeout = value > 0 ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
				}
			}
		}

        void Awake ()
		{
			instance = this;
            
			Initialize ();
		}

		/// <summary>
		/// Prefs are loaded only on the first call, so calling this again keeps the in-memory
		/// values. It resets the download counter and builds the base url from the store address.
		/// </summary>
		public void Initialize ()
		{
			if (prefs == null) {
				prefs = Prefs.Load ("assets");
			}

			streamingPath = Application.streamingAssetsPath;
			cachePath = Application.temporaryCachePath + "/cache";
			dataPath = Application.persistentDataPath;

			if (!Directory.Exists (cachePath)) {
				Directory.CreateDirectory (cachePath);
			}
			if (!Directory.Exists (dataPath + "/files")) {
				Directory.CreateDirectory (dataPath + "/files");
			}

			DownloadsInProgress = 0;

			url = SingleStore.instance.Url + "/" + BookStore.STORE_NAME;
		}

		/// <summary>
		/// Prefs are saved on disable, quit and pause so that cache versions and download progress
		/// survive the app being closed.
		/// </summary>
		void OnDisable ()
		{
			if (prefs != null) {
				prefs.Save ();
			}
		}

		void OnApplicationQuit ()
		{
			if (prefs != null) {
				prefs.Save ();
			}
		}

		void OnApplicationPause (bool paused)
		{
			if (paused && prefs != null) {
				prefs.Save ();
			}
		}

		/// <summary>
		/// Reads the catalog saved by LoadData, or the bundled copy if none has been saved. The
		/// flag is false here, while LoadData passes true only after a network download.
		/// </summary>
		void LoadLocalData (Action<Data, bool> onUpdate)
		{
			string dataFilePath = dataPath + "/data.bor";
			if (!File.Exists (dataFilePath)) {
				StartCoroutine (LinkStreamingFolder (onUpdate));
			} else {
				byte[] dataBytes = File.ReadAllBytes (dataFilePath);
				onUpdate (Data.Parse (dataBytes), false);
			}
		}

		/// <summary>
		/// On a load error the callback receives null.
		/// </summary>
		IEnumerator LinkStreamingFolder (Action<Data, bool> onUpdate)
		{
			// The bundled copy sits inside the apk on Android and in the plain streaming folder elsewhere.
			string filePath = Application.platform == RuntimePlatform.Android
				? "jar:file://" + Application.dataPath + "!/assets/data.bor"
				: "file://" + streamingPath + "/data.bor";
			var loader = new WWW (filePath);
			yield return loader;
			if (!string.IsNullOrEmpty (loader.error)) {
				onUpdate (null, false);
				yield break;
			}
			onUpdate (Data.Parse (loader.bytes), false);
		}

        /// <summary>
        /// Network failures at either step fall back to LoadLocalData, so the callback always runs
        /// once. A catalog that fails to parse is reported as null with the flag true and is not
        /// saved.
        /// </summary>
        public void LoadData(Action<Data, bool> onUpdate)
        {
			string dataName = "/data.bor";
			string timeName = "/data.time";
			string timePath = dataPath + timeName;

			// The tick count makes every request URL unique.
			string pathSuffix = "?t=" + DateTime.UtcNow.Ticks;
			if (Misc.Misc.InternetAvailable ()) {
				LoadRemote (url + timeName + pathSuffix, delegate (WWW www) {
					if (www.isDone && www.error == null) {
						string fileTimestamp = null;
						if (File.Exists (timePath)) {
							fileTimestamp = File.ReadAllText (timePath);
						}
						// Any difference from the saved text, including no saved file, triggers a
						// full download.
						if (www.text != fileTimestamp) {
							LoadRemote (url + dataName + pathSuffix, delegate (WWW updatedWWW) {
								if (updatedWWW.error == null) {
									byte[] dataBytes = updatedWWW.bytes;
									var data = Data.Parse (dataBytes);
									if (data != null) {
										// The catalog is written before the timestamp, so if the
										// second write never happens the old timestamp causes a
										// fresh download next time.
										File.WriteAllBytes (dataPath + dataName, dataBytes);
										File.WriteAllText (timePath, www.text);
										onUpdate (data, true);
									} else {
										onUpdate (null, true);
									}
								} else {
									LoadLocalData (onUpdate);
								}
							});
						} else {
							LoadLocalData (onUpdate);
						}
					} else {
						LoadLocalData (onUpdate);
					}
				});
			} else {
				LoadLocalData (onUpdate);
			}
		}

		/// <summary>
		/// Picks the source in this order: the cache file if its version in prefs matches, then
		/// streaming assets, then the server. Only server results are written to the cache and have
		/// their version recorded. forceReload skips straight to the server.
		/// </summary>
		void LoadWWW (string file, int version, Action<WWW> onComplete, bool forceReload = false)
		{
			string path = null;
			bool saveToCache = false;
			// The lambda reads path and saveToCache when it runs, so the branches below can change
			// them first.
			Action loadRemote = () => LoadRemote (path, delegate(WWW www) {
				if (www.error != null) {
					onComplete (null);
				} else {
					if (saveToCache && www.bytes.Length > 0) {
						// path is reused as the cache destination once the download succeeds.
						path = cachePath + "/" + file;
						if (!Directory.Exists (Path.GetDirectoryName (path))) {
							Directory.CreateDirectory (Path.GetDirectoryName (path));
						}
						File.WriteAllBytes (path, www.bytes);
						prefs.Set (file, version);
					}
					onComplete (www);
				}
			});
			if (!forceReload) {
				path = cachePath + "/" + file;
				if (!File.Exists (path) || prefs.Get<int> (file) != version) {
					path = streamingPath + "/" + file;
					// On platforms where the streaming folder is a URL its existence cannot be
					// checked, so a load is attempted and the server is used on error.
					if (path.Contains ("://")) {
						LoadRemote (path, delegate(WWW www) {
							if (www.error == null) {
								onComplete (www);
							} else {
								path = url + file;
								saveToCache = true;
								loadRemote ();
							}
						});
						return;
					}
					if (!File.Exists (path)) {
						path = url + file + "?t=" + DateTime.UtcNow.Ticks;
						saveToCache = true;
					}
				}
			} else {
				path = url + file;
				saveToCache = true;
			}

			loadRemote ();
        }

        /// <summary>
        /// The action is not called when loading fails. The request is disposed after the texture
        /// is taken from it.
        /// </summary>
        public void Load(string path, int version, Action<Texture2D> action, bool forceReload = false)
        {
			LoadWWW (path, version, delegate (WWW www) {
				if (www != null) {
					Texture2D texture = www.textureNonReadable;
					action(texture);
					www.Dispose();
				}
			}, forceReload);
        }

		/// <summary>
		/// onFail runs on a request error or when the body does not parse as a double.
		/// </summary>
		public void GetCurrentTimestamp (Action<double> onTimestamp, Action onFail)
		{
			string serverUrl = timeServiceUrl;
			var www = new WWW (serverUrl + "/timestamp?t=" + DateTime.UtcNow.Ticks);
			StartCoroutine (MakeServerRequest (www, delegate {
				double timestamp;
				if (www.error == null && double.TryParse(www.text, out timestamp)) {
					onTimestamp (timestamp);
				} else {
					onFail ();
				}
			}));
		}

		IEnumerator MakeServerRequest (WWW www, Action onComplete)
		{
			yield return www;
			onComplete ();
		}

		/// <summary>
		/// Letters, digits, the characters from ' to ., underscore, !, " and DEL are kept, a space
		/// becomes +, and any other character becomes % plus two hex digits of its code. Adding 7
		/// skips the ASCII gap between 9 and A, so '/' (0x2F) gives high 2 and low 15, written as
		/// %2F. The buffer is three times the input, the worst case.
		/// </summary>
		string EscapeURL (string url)
		{
			char[] escaped = new char[url.Length * 3];
			int length = 0;
			foreach (char ch in url) {
				if (((ch > '@') && (ch < '[')) || ((((ch > '`') && (ch < '{')) || ((ch >= '0') && (ch <= '9'))) || ((((ch > '&') && (ch < '/')) || (ch == '_')) || (((ch == '\x007f') || (ch == '!')) || (ch == '"'))))) {
					escaped[length++] = ch;
				} else if (ch == ' ') {
					escaped[length++] = '+';
				} else {
					int high = ch >> 4;
					int low = ch & '\x000f';
					if (high > 9) {
						high += 7;
					}
					if (low > 9) {
						low += 7;
					}
					escaped[length++] = '%';
					escaped[length++] = (char) (0x30 + high);
					escaped[length++] = (char) (0x30 + low);
				}
			}
			return new string (escaped, 0, length);
		}

		/// <summary>
		/// LoadRemoteCoroutine waits while this exceeds 5, so at most six network requests run at
		/// once.
		/// </summary>
		int activeLoadingCount;

		void LoadRemote (string path, Action<WWW> onComplete)
		{
			StartCoroutine (LoadRemoteCoroutine (path, onComplete));
		}

		IEnumerator LoadRemoteCoroutine (string path, Action<WWW> onComplete)
		{
			// A path beginning with '/' or with a drive colon at index 1 is treated as a local
			// file.
			bool loadFromNet = path [0] != '/' && path [1] != ':';

			if (!loadFromNet) {
				path = "file://" + path;
			} else if (path.StartsWith ("jar:")) {
				loadFromNet = false;
				path = path.Replace ("assets//", "assets/");
			}

			if (loadFromNet) {
				while (activeLoadingCount > 5) {
					yield return null;
				}
				activeLoadingCount++;
			}

			int triesCount = 0;
			int timer = 0;
			var www = new WWW (path);
			for (;;) {
				// Polling once per real second means even local loads take at least a second.
				yield return new WaitForSecondsRealtime (1f);
				timer++;
				NDebug.Log ("Tick: " + timer);
				// Finishes on success, on a local path once it has been restarted, or once network
				// restarts exceed repeatesOnFailed.
				if ((www.isDone && www.error == null) || (!loadFromNet && triesCount > 0) || triesCount > repeatesOnFailed) {
					if (loadFromNet) {
						activeLoadingCount--;
					}
					onComplete (www);
					break;
				}
				// A request that has already failed is retried at once instead of waiting out the
				// timeout.
				if (timer > timeout || (www.isDone && www.error != null)) {
					NDebug.Log ("Timeout");
					www.Dispose ();
					www = new WWW (path);
					timer = 0;
					triesCount++;
				}
			}
		}

		public bool IsBookDownloaded (Book bookData)
		{
			if (bookData == null) return false;
			// Counts as downloaded only when the recorded version matches the catalog version and
			// content exists locally or in streaming assets.
			return bookData.DownloadedVersion == bookData.version && (Directory.Exists (GetBookPath (bookData)) || HasBookStreamingAssetsData (bookData));
		}

		public bool IsBookNeedToUpdate (Book bookData)
		{
			if (bookData == null) return false;
			return bookData.DownloadedVersion != bookData.version && (Directory.Exists (GetBookPath (bookData)) || HasBookStreamingAssetsData (bookData));
		}

		public bool HasDownloadedContent (Book bookData)
		{
			if (bookData == null) return false;
			var downloadPath = GetBookPath (bookData);
			return Directory.Exists (downloadPath) || File.Exists (downloadPath + ".zip");
		}

		public string GetBookPath (Book bookData)
		{
			return dataPath + "/files/" + bookData.key + "-" + UserPreferences.instance.Language;
		}
		public string GetBookStreamingAssetsPath (Book bookData)
		{
			return streamingPath + "/files/" + bookData.key + "-" + UserPreferences.instance.Language;
		}

		public bool HasBookStreamingAssetsData (Book bookData)
		{
			// True for exactly one book key, so every other book relies on downloaded content.
			return bookData.key == "94";
		}

		public bool IsPartiallyDownloaded (Book bookData)
		{
			if (bookData == null) return false;
			string bookPath = GetBookPath (bookData);
			string key = "downloading-version-" + bookData.key;
			// The prefs key is the one DownloadBook sets before it starts, so a zip left from an
			// older version does not count.
			return File.Exists (bookPath + ".zip") && prefs.Get<int> (key) == bookData.version;
		}

		public float PartiallyDownloadedProgress (Book bookData)
		{
			if (bookData == null) return 0f;
			string key = "downloading-version-" + bookData.key + "-progress";
			// Written by DownloadBook's progress callback, in the range 0 to 1.
			return prefs.Get<float> (key);
		}

		public bool IsDownloadingBook ()
		{
			return DownloadsInProgress > 0;
		}

		/// <summary>
		/// Removes the extracted folder and any partial zip, but leaves prefs entries in place.
		/// </summary>
		public void DeleteBook (Book bookData)
		{
			var bookPath = GetBookPath(bookData);
			if (Directory.Exists(bookPath)) {
				Directory.Delete (bookPath, true);
			}
			if (File.Exists(bookPath + ".zip")) {
				File.Delete (bookPath + ".zip");
			}
		}

		/// <summary>
		/// A partial zip is kept for resuming only when it belongs to the same version, otherwise
		/// it is deleted. The returned cancelCallback sets a flag in the shared Hashtable that the
		/// download and unzip coroutines poll. When the queue is full it is null and no download
		/// starts.
		/// </summary>
		public void DownloadBook (Book bookData, string token, Action<Book, float> onProgress, Action<Book> onSuccess, Action<Book, Error> onFail, Action<Book> onCancel, out Action cancelCallback)
		{
			if (onProgress != null) {
				onProgress (bookData, bookData.DownloadProgress);
			}

			if (this.DownloadsInProgress >= SIMULTANEOUS_DOWNLOADS_COUNT) {
				cancelCallback = null;
				onFail(bookData, Error.QUEUE_IS_FULL);
				return;
			}

			string bookPath = GetBookPath (bookData);
			string downloadingKey = "downloading-version-" + bookData.key;
			if (File.Exists (bookPath + ".zip") && prefs.Get<int> (downloadingKey) != bookData.version) {
				File.Delete (bookPath + ".zip");
			}
			prefs.Set (downloadingKey, bookData.version);
			prefs.Save ();

			this.DownloadsInProgress++;
			this.downloadingBook = bookData;
			bookData.DownloadedVersion = bookData.version;
			if (Directory.Exists (bookPath)) {
				Directory.Delete (bookPath, true);
			}

			var mutableParams = new Hashtable ();
			cancelCallback = () => mutableParams ["cancel"] = true;

			// Every platform other than Android requests the ios archive.
			string platform = "ios";
			switch (Application.platform) {
			case RuntimePlatform.Android: platform = "android"; break;
			case RuntimePlatform.IPhonePlayer: platform = "ios"; break;
			default: break;
			}

			string lowres = string.Empty;
			bookData.IsLowQuality = false;
			// A 1280x720 screen has a longest side of 1280, under 1300, so it gets the -lowres
			// archive. Less than 1000 of system memory does the same.
			if (Mathf.Max (Screen.width, Screen.height) < 1300 || SystemInfo.systemMemorySize < 1000) {
				lowres = "-lowres";
				bookData.IsLowQuality = true;
			}
			DownloadZip (url + token + platform + "-" +  UserPreferences.instance.Language + lowres + ".zip", bookPath, delegate(float progress) {
				prefs.Set (downloadingKey + "-progress", progress);
				if (onProgress != null) {
					onProgress (bookData, progress);
				}
				}, delegate {
					prefs.DeleteKey (downloadingKey);
					bookData.DownloadedVersion = bookData.version;
					prefs.Save ();
					this.DownloadsInProgress--;
					this.downloadingBook = null;
					onSuccess (bookData);
				}, delegate {
					this.DownloadsInProgress--;
					this.downloadingBook = null;
					onFail (bookData, Error.INVALID_CONNECTION);
				}, delegate {
					this.DownloadsInProgress--;
					this.downloadingBook = null;
					onCancel (bookData);
				}, mutableParams);
		}

		/// <summary>
		/// Progress is split 90 percent download and 10 percent unzip, so download 0.5 reports 0.45
		/// and unzip 0.5 reports 0.95. Extracting into -tmp and moving it afterwards means the
		/// final folder, which marks a book as present, appears only when complete.
		/// </summary>
		void DownloadZip (string url, string path, Action<float> onProgress, Action onComplete, Action onFail, Action onCancel, Hashtable mutableParams)
		{
			NDebug.Log ("Download", url);

			if (Directory.Exists (path)) {
				Directory.Delete (path, true);
			}
			if (Directory.Exists (path + "-tmp")) {
				Directory.Delete (path + "-tmp", true);
			}

			Download (url, path + ".zip", delegate(float progress) {
				onProgress (progress * 0.9f);
			}, delegate {
				StartCoroutine (UnzipCoroutine (path + ".zip", path + "-tmp", delegate(float progress) {
					onProgress (progress * 0.1f + 0.9f);
				}, delegate {
					Directory.Move (path + "-tmp", path);
					onComplete ();
				}, onFail, onCancel, mutableParams));
			}, onFail, onCancel, mutableParams);
		}

		/// <summary>
		/// After a failure the coroutine is started again up to tries more times, four attempts by
		/// default. Each attempt resumes from the end of the partial file.
		/// </summary>
		void Download (string url, string file, Action<float> onProgress, Action onComplete, Action onFail, Action onCancel, Hashtable mutableParams, int tries = 3)
		{
			StartCoroutine(DownloadCoroutine(url, file, onProgress, onComplete, delegate {
				if (tries > 0) {
					Download (url, file, onProgress, onComplete, onFail, onCancel, mutableParams, tries - 1);
				} else {
					onFail ();
				}
			}, onCancel, mutableParams));
		}

		/// <summary>
		/// Done, failed and progress are shared with the worker closure and polled once per frame.
		/// The zip is deleted only after a successful unzip, so a failed unzip keeps it. Its
		/// partial output is removed. The worker attaches to the Java VM around the Unzip call and
		/// detaches even if it throws.
		/// </summary>
		IEnumerator UnzipCoroutine (string zipFile, string outDirectory, Action<float> onProgress, Action onComplete, Action onFail, Action onCancel, Hashtable mutableParams)
		{
			if (Directory.Exists (outDirectory)) {
				Directory.Delete (outDirectory, true);
			}

			float progress = 0;
			bool done = false;
			bool failed = false;
			bool cancel = false;
			ZipUtil.Prepare();
			ThreadPool.QueueUserWorkItem(delegate {
				try {
					AndroidJNI.AttachCurrentThread();
					try {
						ZipUtil.Unzip(zipFile, outDirectory);
					} finally {
						AndroidJNI.DetachCurrentThread();
					}
					File.Delete(zipFile);
					progress = 1;
				} catch (Exception e) {
					NDebug.LogError (e);
					failed = true;
					if (Directory.Exists (outDirectory)) {
						Directory.Delete (outDirectory, true);
					}
				} finally {
					done = true;
				}
			});
			while (!done) {
				yield return new WaitForEndOfFrame ();
				// Once the cancel flag is seen the coroutine stops reporting and calls onCancel.
				if (mutableParams.Get<bool> ("cancel")) cancel = true;
				if (cancel) {
					onCancel ();
					yield break;
				}
				if (unzipProgressMap != null) {
					// Progress comes from UnzipProgressCallback, keyed by the output directory.
					unzipProgressMap.TryGetValue (outDirectory, out progress);
				}
				onProgress (progress);
			}
			if (failed) {
				onFail ();
			} else {
				onComplete ();
			}
		}

		Dictionary<string, float> unzipProgressMap;

		/// <summary>
		/// Splits the message at the last '|', so "dir-tmp|42" stores 0.42 for "dir-tmp". Messages
		/// with no separator or one at the start are ignored.
		/// </summary>
		public void UnzipProgressCallback (string message) {
			if (message == null) return;
			if (unzipProgressMap == null) {
				unzipProgressMap = new Dictionary<string, float> ();
			}
			int idx = message.LastIndexOf ('|');
			if (idx <= 0) return;
			string outDir = message.Substring (0, idx);
			int progress;
			if (int.TryParse (message.Substring (idx + 1), out progress)) {
				unzipProgressMap [outDir] = progress / 100f;
			}
		}

		/// <summary>
		/// A first request for bytes 0-2048 is used only to read the total size from the
		/// Content-Range header.
		/// </summary>
		IEnumerator DownloadCoroutine (string url, string file, Action<float> onProgress, Action onComplete, Action onFail, Action onCancel, Hashtable mutableParams)
		{
			var www = new WWW (url, null, new Dictionary<string, string>{{ "Range", "bytes=0-2048" }});
			yield return www;
			if (www.error != null) {
				NDebug.Log (url);
				NDebug.LogError (www.error);
				onFail ();
				yield break;
			}
			string contentRange;
			if (www.responseHeaders.TryGetValue ("CONTENT-RANGE", out contentRange) && contentRange.StartsWith ("bytes 0-")) {
				www.Dispose ();
                // "bytes 0-2048/5000000" gives a size of 5000000.
                int size = int.Parse(contentRange.Split ('/')[1]);
				if (size <= 0) {
					onFail ();
					yield break;
				}
				using (var f = File.Open (file, FileMode.Append))
				using (var writer = new BinaryWriter (f)) {
					// Append mode puts the stream at the end of any partial file, so index starts
					// at the bytes already saved. With 3 MB saved, the first chunk requested is
					// bytes=3145728-4194303.
					long index = writer.Seek (0, SeekOrigin.End);
					while (index < size) {
						// Each chunk asks for 1 MB, and the index query makes every chunk URL
						// different.
						www = new WWW (url + "?index=" + index, null, new Dictionary<string, string>{
							{ "Range", "bytes=" + index + "-" + (index + 1048576L - 1L) }
						});
						while (!www.isDone) {
							yield return null;
							if (mutableParams.Get<bool> ("cancel")) {
                                onCancel();
                                yield break;
                            }
							if (www.error == null && www.progress != 0.5f) {
                                // With size 2621440, index 2097152 and request progress 0.5, this
                                // reports (2097152 + 262144) / 2621440 = 0.9.
                                onProgress((index + www.progress * Mathf.Min(1048576f, size - index)) / size);
                            }
                        }

                        if (www.error != null)
                        {
							onFail ();
							yield break;
						}

						writer.Write (www.bytes);
						// index advances by the bytes actually received, so a short chunk is
						// followed by a request for the remainder.
						index += www.bytes.Length;
						www.Dispose ();
					}
				}
			}

            onComplete();
		}
	}
}
