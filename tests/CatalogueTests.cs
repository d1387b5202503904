using System;
using System.Collections;
using System.Collections.Generic;
using System.Formats.Cbor;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using BookStore;
using BookStore.Structure;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>The catalogue (data.bor, data.time), covers and book downloads of AssetsManager.</summary>
	public class CatalogueTests : AppTest
	{
		/// <summary>
		/// Served files laid out under the test binaries' folder; the tests read their expected
		/// data.time, covers and book.json from here.
		/// </summary>
		static readonly string content = Path.Combine(AppContext.BaseDirectory, "content");

		/// <summary>
		/// Encodes a whole value tree as one CBOR data item and returns its bytes.
		/// </summary>
		static byte[] Cbor(object value)
		{
			var writer = new CborWriter();
			Write(writer, value);
			return writer.Encode();
		}

		/// <summary>
		/// Strings, ints and bools become scalars, and an IDictionary becomes a definite-length map
		/// with each key written like a value. Anything else is cast to IList, so a long, a double
		/// or null throws here instead of being encoded. Map entries follow the Hashtable's
		/// enumeration order, not the order they were added in.
		/// </summary>
		static void Write(CborWriter writer, object value)
		{
			if (value is string) writer.WriteTextString((string)value);
			else if (value is int) writer.WriteInt32((int)value);
			else if (value is bool) writer.WriteBoolean((bool)value);
			else if (value is IDictionary) {
				var map = (IDictionary)value;
				writer.WriteStartMap(map.Count);
				foreach (DictionaryEntry entry in map) { Write(writer, entry.Key); Write(writer, entry.Value); }
				writer.WriteEndMap();
			} else {
				var list = (IList)value;
				writer.WriteStartArray(list.Count);
				foreach (object item in list) Write(writer, item);
				writer.WriteEndArray();
			}
		}

		/// <summary>A catalogue whose book titles start with the given text.</summary>
		static byte[] Catalogue(string title)
		{
			// A lambda, so each locale gets its own Hashtables. Each language also names an
			// unknown trial key (ghost_trial) and an unknown category book (gone); the offline
			// test checks what the parser does with them.
			Func<Hashtable> language = () => new Hashtable {
				{ "books", new object[] {
					new Hashtable { { "key", "single" }, { "title", title }, { "version", 1 }, { "type", "2d_book" }, { "inapp", "single.book" } },
					new Hashtable { { "key", "tale" }, { "title", title + " tale" }, { "version", 3 }, { "type", "audiobook" } },
					new Hashtable { { "key", "tale_trial" }, { "title", "trial" }, { "version", 1 }, { "is_free", true } } } },
				{ "trialbooks", new Hashtable { { "tale_trial", "tale" }, { "ghost_trial", "tale" } } },
				{ "categories", new object[] { new Hashtable { { "title", "All" }, { "book_type", "all" }, { "books", new object[] { "tale", "gone", "single" } } } } } };
			// Two locales with the same content, and one in-app purchase whose appstore id the
			// offline test reads back as iosId.
			return Cbor(new Hashtable {
				{ "locales", new Hashtable { { "en", language() }, { "ru", language() } } },
				{ "inapps", new Hashtable { { "single.book", new Hashtable { { "type", "non-consumable" },
					{ "platforms", new Hashtable { { "appstore", "com.example.single.book" }, { "googleplay", "single.book" } } } } } } } });
		}

		/// <summary>
		/// The English "single" title is the one field Catalogue sets from its argument, so it
		/// tells which catalogue copy was loaded.
		/// </summary>
		static string Title(Data data) { return data.languages["en"].booksCache["single"].title; }

		/// <summary>
		/// Runs frames until LoadData's callback has run, failing after 10 seconds. updated gets
		/// the callback's second argument, which the first test shows is true after a download and
		/// false when the local copy was read.
		/// </summary>
		static Data LoadData(out bool updated)
		{
			Data loaded = null;
			// Nullable, so a callback that has not run yet differs from one that passed false.
			bool? fromNetwork = null;
			Store.assetsManager.LoadData((data, network) => { loaded = data; fromNetwork = network; });
			Assert.True(Until(() => fromNetwork != null, 10f), "LoadData did not call back");
			updated = fromNetwork.Value;
			return loaded;
		}

		[Fact]
		public void FirstLoadSavesCatalogueAndSameVersionReadsLocalCopy()
		{
			// On an empty data folder the first start downloads the catalogue and saves data.bor
			// and data.time, matching the served files.
			StartApp();
			string bor = Path.Combine(dataDir, "data.bor"), time = Path.Combine(dataDir, "data.time");
			Assert.Equal(File.ReadAllText(Path.Combine(content, "data.time")), File.ReadAllText(time));
			Assert.Equal("The Little Dragon", Title(Data.Parse(File.ReadAllBytes(bor))));
			Assert.Equal("The Little Dragon", Title(Store.data));

			bool updated;
			// data.time still matches the server, so the next load reads this overwritten local
			// data.bor: title "Local", not updated.
			File.WriteAllBytes(bor, Catalogue("Local"));
			Assert.Equal("Local", Title(LoadData(out updated)));
			Assert.False(updated);

			// Another version on the server: downloaded and saved again.
			File.WriteAllText(time, "0");
			Assert.Equal("The Little Dragon", Title(LoadData(out updated)));
			Assert.True(updated);
			Assert.Equal("The Little Dragon", Title(Data.Parse(File.ReadAllBytes(bor))));
			Assert.Equal(File.ReadAllText(Path.Combine(content, "data.time")), File.ReadAllText(time));

			// A new time whose data.bor fails to download is not saved, so the next load asks again;
			// the failure is seen without waiting out the timeout, and the local copy is read.
			string server = Directory.CreateDirectory(Path.Combine(dataDir, "server")).FullName;
			// The folder holds a data.time but no data.bor, so the time check sees a new version
			// while the catalogue download fails.
			File.WriteAllText(Path.Combine(server, "data.time"), "2");
			UnityHost.SetField(Store.assetsManager, "url", server);
			Assert.Equal("The Little Dragon", Title(LoadData(out updated)));
			Assert.False(updated);
			Assert.Equal(File.ReadAllText(Path.Combine(content, "data.time")), File.ReadAllText(time));
		}

		[Fact]
		public void OfflineStartParsesLocalCborCatalogueAndAccountWaitsForNetwork()
		{
			// The local catalogue is put in place and the network marked unreachable before the
			// start, so startup has to parse the local CBOR copy.
			Directory.CreateDirectory(dataDir);
			File.WriteAllBytes(Path.Combine(dataDir, "data.bor"), Catalogue("Local"));
			Application.internetReachability = NetworkReachability.NotReachable;
			StartApp();

			Assert.Equal(new[] { "en", "ru" }, Store.data.languages.Keys.OrderBy(k => k));
			var en = Store.data.languages["en"];
			Assert.Equal(new[] { "single", "tale", "tale_trial" }, en.books.Select(b => b.key));
			Assert.Equal("Local tale", en.booksCache["tale"].title);
			Assert.Equal(3, en.booksCache["tale"].version);
			Assert.Equal(Book.Type.AudioBook, en.booksCache["tale"].type);
			Assert.True(en.booksCache["tale_trial"].isFree);
			// A trial pair naming an unknown book is dropped; a category keeps only known books.
			Assert.Equal(new Dictionary<string, string> { { "tale_trial", "tale" } }, en.trialBooks);
			Assert.Same(en.booksCache["tale"], en.booksCache["tale_trial"].GetFullVersion);
			Assert.Equal(new[] { "tale", "single" }, en.categories[0].books.Select(b => b.key));
			Assert.Equal("com.example.single.book", Store.data.inApps["single.book"].iosId);
			// Parse gives null for bytes that are not valid CBOR and for a map without "locales".
			Assert.Null(Data.Parse(new byte[] { 0xff, 1, 2 }));
			Assert.Null(Data.Parse(Cbor(new Hashtable { { "books", new object[0] } })));
			// A freshly parsed Data has no current language until one is chosen.
			Assert.Null(Data.Parse(Catalogue("Local")).CurrentLanguageData);

			// A book with an expiry moves to index 2 of the first category, or to its end when that
			// is shorter; before any language is loaded, only its flags are kept.
			var expiring = new ArrayList { new Hashtable { { "key", "tale" }, { "expires_at", 5 } }, new Hashtable { { "key", "single" }, { "expires_at", 6 } } };
			new Data().UpdateBooksData(expiring);
			Store.data.UpdateBooksData(expiring);
			// The category's booksID is tale, gone, single. Moving tale to index 2 gives gone,
			// single, tale; moving single to index 2 then gives gone, tale, single.
			Assert.Equal(new[] { "gone", "tale", "single" }, Store.data.CurrentLanguageData.categories[0].booksID);
			// The expiry is kept in book prefs under "expires-at-" plus the book key.
			Assert.Equal(5, User.bookPrefs.Get<int>("expires-at-tale"));

			// With no local copy, the bundled catalogue in the streaming folder is read.
			string bundled = Directory.CreateDirectory(Path.Combine(dataDir, "bundled")).FullName;
			File.WriteAllBytes(Path.Combine(bundled, "data.bor"), Catalogue("Bundled"));
			File.Delete(Path.Combine(dataDir, "data.bor"));
			// With the local data.bor deleted and the network still off, LoadData falls back to
			// the "Bundled" catalogue in this folder.
			UnityHost.SetField(Store.assetsManager, "streamingPath", bundled);
			bool updated;
			Assert.Equal("Bundled", Title(LoadData(out updated)));

			// While unreachable, the single-book overlay stays hidden and UserID stays empty; once
			// reachable, both appear within 5 seconds.
			Run(1.5f);
			Assert.False(Store.overlaySingleBookUI.activeSelf);
			Assert.Equal("", User.UserID);
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			Assert.True(Until(() => Store.overlaySingleBookUI.activeSelf, 5f));
			Assert.NotEqual("", User.UserID);
		}

		/// <summary>
		/// Runs frames until the cover arrives and returns its bytes, which the stub texture keeps
		/// exactly as loaded.
		/// </summary>
		static byte[] Cover(string file, int version)
		{
			Texture2D texture = null;
			Store.assetsManager.Load(file, version, t => texture = t);
			Assert.True(Until(() => texture != null, 10f), file + " did not load");
			return texture.GetRawTextureData();
		}

		[Fact]
		public void CoverIsCachedWhileItsVersionHoldsAndBundledCoverIsRead()
		{
			StartApp();
			// Downloaded covers are saved here under their own file names.
			string cached = Path.Combine(Application.temporaryCachePath, "cache", "covers");
			var served = File.ReadAllBytes(Path.Combine(content, "covers", "second.jpg"));
			Assert.Equal(served, Cover("/covers/second.jpg", 1));
			Assert.Equal(served, File.ReadAllBytes(Path.Combine(cached, "second.jpg")));

			// With the version unchanged, the edited cached bytes come back, so the server is not
			// asked again; version 2 downloads the served file again.
			File.WriteAllBytes(Path.Combine(cached, "second.jpg"), new byte[] { 7, 7 });
			Assert.Equal(new byte[] { 7, 7 }, Cover("/covers/second.jpg", 1));
			Assert.Equal(served, Cover("/covers/second.jpg", 2));

			// A cover found in streaming assets is read from there and not copied into the cache.
			var bundled = File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, "covers", "single.jpg"));
			Assert.Equal(bundled, Cover("/covers/single.jpg", 1));
			Assert.False(File.Exists(Path.Combine(cached, "single.jpg")));
		}

		[Fact]
		public void DownloadBookResumesPartialZipUnzipsCancelsAndFullQueueFails()
		{
			StartApp();
			var assets = Store.assetsManager;
			var book = Store.data.languages["en"].booksCache["second"];
			string path = assets.GetBookPath(book);
			byte[] zip;
			using (var http = new HttpClient())
				zip = http.GetByteArrayAsync(backend.Url + "/61-hy4pRX/books/second-ios-English-lowres.zip").Result;
			// A download of this version was cut off after 100 bytes.
			Prefs.Load("assets").Set("downloading-version-second", book.version);
			File.WriteAllBytes(path + ".zip", zip.Take(100).ToArray());
			// A partial download is this pref equal to the book's version plus a ".zip" next to
			// the book path.
			Assert.True(assets.IsPartiallyDownloaded(book));

			var progress = new List<float>();
			Book done = null;
			AssetsManager.Error? error = null;
			Action cancel;
			// Callbacks in order: progress, done, error, canceled; the cancel action comes back
			// through the out parameter.
			assets.DownloadBook(book, "/books/second-", (b, p) => progress.Add(p), b => done = b, (b, e) => error = e, b => { }, out cancel);
			Assert.NotNull(cancel);
			Assert.True(assets.IsDownloadingBook());
			Assert.True(Until(() => done != null || error != null, 10f));
			Assert.Null(error);
			Assert.Equal(File.ReadAllText(Path.Combine(content, "books", "second", "book.json")), File.ReadAllText(path + "/book.json"));
			Assert.False(File.Exists(path + ".zip"));
			Assert.True(assets.IsBookDownloaded(book));
			Assert.False(assets.IsDownloadingBook());
			Assert.True(book.IsLowQuality);
			// Progress ends at exactly 1 and never goes down.
			Assert.Equal(1f, progress.Last());
			Assert.Equal(progress.OrderBy(p => p), progress);

			// A cancel while the zip is unzipped ends the download as canceled; the book is not moved in.
			using (var archive = ZipFile.Open(path + ".zip", ZipArchiveMode.Create))
			using (var entry = archive.CreateEntry("pages.bin").Open())
				entry.Write(new byte[64 << 20], 0, 64 << 20);
			// The zip just written holds one 64 MiB entry (64 << 20 = 67,108,864 zero bytes), so
			// unzipping lasts long enough for the cancel to land. This pref marks the zip as this
			// version's partial download.
			Prefs.Load("assets").Set("downloading-version-second", book.version);
			Book canceled = null;
			done = null;
			assets.DownloadBook(book, "/books/second-", (b, p) => { }, b => done = b, (b, e) => error = e, b => canceled = b, out cancel);
			// Unzipping goes into path + "-tmp" first; waiting for that folder makes the cancel
			// arrive during the unzip.
			Assert.True(Until(() => Directory.Exists(path + "-tmp"), 10f));
			cancel();
			Assert.True(Until(() => canceled != null || done != null, 10f));
			Assert.Same(book, canceled);
			Assert.False(Directory.Exists(path));
			Assert.False(assets.IsDownloadingBook());
			// The zip can disappear later than the canceled callback runs, so this waits for it.
			Assert.True(Until(() => !File.Exists(path + ".zip"), 10f));

			// With 10 downloads counted as running, DownloadBook reports QUEUE_IS_FULL through the
			// error callback before any frame runs, and leaves cancel null.
			assets.DownloadsInProgress = 10;
			assets.DownloadBook(book, "/books/second-", (b, p) => { }, b => done = null, (b, e) => error = e, b => { }, out cancel);
			Assert.Equal(AssetsManager.Error.QUEUE_IS_FULL, error);
			Assert.Null(cancel);
		}
	}
}
