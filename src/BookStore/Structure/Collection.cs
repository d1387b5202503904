/*
 * Describes a book collection parsed from a server table and keeps its purchase state in
 * Preferences, under keys built from the collection key. The constructor reads the fields and the
 * book ids, and Language.FillCollection later turns those ids into Book objects. IsPurchased and
 * PurchaseTime read and write the stored values.
 */
using System;
using System.Collections;
using I2.Loc;

namespace BookStore.Structure
{
    public class Collection
    {
        public string key;
        public string title;
        public string[] booksID;
        public string description;
        public Book.Type type;
        public string inapp;
        public int coverVersion;
        public Book[] books;
        public bool visible;

        public Collection(Hashtable data)
        {
            this.key = data.Get<string>("key");
            this.title = data.Get<string>("title");
            this.description = data.Get<string>("description");
            // inapp is null and visible is false when the table lacks them; coverVersion comes
            // from images_version, or 0 if it is absent.
            this.inapp = data.Get<string>("inapp", null);
            this.visible = data.Get<bool>("visible", false);
            this.coverVersion = data.GetInt("images_version", 0);

            // Same book_type mapping as Category; anything unrecognized gives Undefined.
            switch (data["book_type"] as string)
            {
                case "2d_book":
                    type = Book.Type.Book2D;
                    break;

                case "3d_book":
                    type = Book.Type.Book3D;
                    break;

                case "audiobook":
                    type = Book.Type.AudioBook;
                    break;

                case "interactive_cartoon":
                    type = Book.Type.InteractiveСartoon;
                    break;

                case "all":
                    type = Book.Type.AllBooks;
                    break;

                default:
                    type = Book.Type.Undefined;
                    break;
            }

            var booksID = data.Get<ArrayList>("books", null);
            if (booksID != null)
            {
                this.booksID = new string[booksID.Count];
                for (var i = 0; i < this.booksID.Length; i++)
                {
                    this.booksID[i] = booksID[i] as string;
                }
            }
        }

        public string CoverPath {
            get {
                return "/covers/" + UserPreferences.instance.Language + "/collection-" + key + Data.RetinaSuffix + ".jpg";
            }
        }

        public bool IsPurchased
        {
            get {
                return Preferences.instance.prefs.Get<bool>("is-purchased-collection-" + key, false);
            }
            // Writes only when the value changes, and then also stamps the purchase time, so
            // setting the same value again keeps the earlier time.
            set {
                if (Preferences.instance.prefs.Get<bool>("is-purchased-collection-" + key, false) != value)
                {                                
                    Preferences.instance.prefs.Set("is-purchased-collection-" + key, value);
                    Preferences.instance.prefs.Set("purchase-time-collection-" + key, UserPreferences.instance.UnixTimeNow());
                }
            }
        }

        /// <summary>
        /// Unix time of the last change to IsPurchased, or 0 if it was never set.
        /// </summary>
        public int PurchaseTime {
            get {
                return Preferences.instance.prefs.Get<int>("purchase-time-collection-" + key, 0);
            }
        }
    }
}
