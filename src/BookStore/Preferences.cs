/*
 * Holds the store's user settings as a scene component. Awake loads the "store-prefs" data into
 * prefs and publishes the component as the static instance, so other code can only use it after
 * Awake has run. Coins and BadgeCount live in that instance data, while the volumes and RateUs go
 * through the static Prefs API. The change events let listeners react to coins, book type and
 * audio changes. Lifecycle callbacks flush both stores when the app is disabled, quits or pauses.
 */
namespace BookStore
{
    using UnityEngine;

    public class Preferences : MonoBehaviour
    {
        public BookStore bookStore;
        /// <summary>
        /// BookType is kept only in memory and is not written to either store.
        /// </summary>
        private int _bookType;

        [System.NonSerialized]
        public Prefs.Data prefs;

        public static Preferences instance;

        public int Coins
        {
            get
            {
                return prefs.Get<int>("coins", 0);
            }
            set
            {
                // Negative amounts are clamped to 0, so setting -5 stores 0, and listeners receive
                // the clamped value. A change is saved at once.
                value = Mathf.Max(value, 0);
                if (Coins != value)
                {
                    prefs.Set("coins", value);
                    Save();
                    if (onCoinsChange != null)
                    {
                        onCoinsChange(value);
                    }
                }
            }
        }

        public event System.Action<int> onCoinsChange;

        public event System.Action onLanguageChange;


        public int BookType{
            get
            {
               
                return _bookType;
            }
            set
            {
               
                if (_bookType != value) {
                    _bookType = value;  
                    if (onBookTypeSettingsChanged != null) {
                        onBookTypeSettingsChanged();
                    }
                }
            }
        }

        public event System.Action onBookTypeSettingsChanged;

        public int BadgeCount
        {
            get
            {
                return prefs.Get<int>("badge_count", 0);
            }
            set
            {
                // Unlike Coins, this setter writes to prefs without calling Save.
                if ( BadgeCount != value )
                {
                    prefs.Set("badge_count", value);
                }
            }
        }


        public float MusicVolume
        {
            get
            {
                return Prefs.Get<float>("music_volume", 1f);
            }

            set
            {
                // The comparison uses the unclamped value, so setting 1.5 while 1 is stored writes
                // 1 again and still raises onAudioVolumeChange.
                if (MusicVolume != value)
                {
                    Prefs.Set("music_volume", Mathf.Clamp01(value));
                    if (onAudioVolumeChange != null)
                    {
                        onAudioVolumeChange();
                    }
                }
            }
        }

        

        public float SoundFXVolume
        {
            get
            {
                return Prefs.Get<float>("sfx_volume", 1f);
            }

            set
            {
                if (SoundFXVolume != value)
                {
                    Prefs.Set("sfx_volume", Mathf.Clamp01(value));
                    if (onAudioVolumeChange != null)
                    {
                        onAudioVolumeChange();
                    }
                }
            }
        }

        public event System.Action onAudioVolumeChange;

        public bool RateUs
        {
            get
            {
                return Prefs.Get<bool>("rate_us", false);
            }

            set
            {
                if (this.RateUs != value)
                {
                    Prefs.Set("rate_us", value);
                }
            }
        }

        private void Awake()
        {
            prefs = Prefs.Load("store-prefs", false);
            // instance is assigned only after prefs has loaded, so anyone reaching it through
            // instance sees loaded data.
            instance = this;  
        }

        public void Save()
        {
            // Writes happen only when prefs reports unsaved changes.
            if (prefs.dirty)
            {                
                prefs.Save();
            }
        }

        void OnDisable()
        {
            Save();
            Prefs.Save(false);
        }

        void OnApplicationQuit()
        {
            Save();
            Prefs.Save(false);
        }

        void OnApplicationPause(bool paused)
        {
            // Flushes on pausing only, not when the app resumes.
            if (paused)
            {
                Save();
                Prefs.Save(false);
            }
        }
    }
}
