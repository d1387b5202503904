/*
 * Holds one level parsed from a server table and keeps its completion flag and time in the
 * Prefs.Data assigned to prefs.
 */
using System.Collections;
using I2.Loc;

namespace BookStore.Structure
{
    public class Level
    {
        public string id;
        public string title;
        public int booksCount;

        /// <summary>
        /// Not set by the constructor; it must be assigned before IsCompleted is used.
        /// </summary>
        public Prefs.Data prefs;

        public Level(Hashtable data) {
            this.id = data.Get<string>("id");
            this.title = data.Get<string>("title");
            this.booksCount = data.GetInt("books_count", 0);
        }

        public bool IsCompleted {
            get {
                return prefs.Get<bool>("is-level-complete-" + this.id);
            }
            // Writes only when the value changes, and then also stamps the completion time.
            set {
                if (prefs.Get<bool>("is-level-complete-" + this.id) != value) {
                    prefs.Set("is-level-complete-" + this.id, value);
                    prefs.Set("level-complete-time-" + this.id, UserPreferences.instance.UnixTimeNow());
                }
            }
        }
    }
}
