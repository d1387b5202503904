/*
 * Runs a single-book store around the book player. It binds the player's store callbacks, picks
 * the locale, loads the book and its in-app data, and routes purchases, restores, ratings and
 * external links through a parents gate. Startup runs in two lanes: Start waits 0.3 s before
 * localizing and loading data, while DelayedInit waits for connectivity, initializes the account
 * and sets synced on success. Bonus flags live in user preferences and are pushed to the account
 * by SaveBonusState; on resume they can unlock the book when a store app is detected. The
 * installed-app helpers use Android Java calls and report false on other platforms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BookPlayer;
using BookStore.Structure;
using BookStore.Misc;
using System.Security.Cryptography;

namespace BookStore.Single
{
    public class SingleStore : BookStore
    {
        /// <summary>
        /// Each name, passed through GetBundleName, gives a URL scheme probed by IsFirstInstalled;
        /// current_build_inapp marks the entry that is skipped.
        /// </summary>
        public enum BUILDS_INAPPS
        {
            custom,
            snowqueen1,
            snowqueen2,
            cinderella,
            beautyandbeast,
            woodenhut,
            twelvemonths,
            sleapingbeauty,
            threelittlepigs,
            threebears,
            turnip,
            pussinboots,
            fablesofkrilov,
            snowwhite,
            wolfandsevenkids,
            uglyduckling,
            redridinghood,
            tinderbox,
            princessandpea,
            rumpelshtilshen,
            mothersnow,
            threespinners,
            littleredhen,
            shurale,
            gingerbreadman,
            alphabet,
            toonbox_kitnkate_preparations,
            veryroundplanet,
            dimmtales_girlanddream,
            fablesofaesop,
            pengui_full,
            pengui,
            preschool,
            preschool_full
        }

        [Serializable]
        public class StoreSchemeDetections
        {
            public string schemeURL;
            public string bundleID;
            public RuntimePlatform platform;
            public string url;
        }

        /// <summary>
        /// Assigned in Awake; the static helpers read it, so they need Awake to have run.
        /// </summary>
        public static SingleStore instance = null;
        public AccountManager accountManager;
        /// <summary>
        /// The new modifier hides the inherited member of the same name; when it has a non-empty
        /// id, LoadData builds the in-app data from it alone.
        /// </summary>
        public new InAppPurchase InApp;
        public BUILDS_INAPPS current_build_inapp;

        [Space()]
        public bool overwritePriceButton = false;

        [Space()]
        public string bookId = "single";
        public bool canLoadGameOnAwake = true;
        /// <summary>
        /// Static default until LocalizePlayerLocale overwrites it 0.3 s after Start; GetBundleName
        /// appends it unless it is "ru".
        /// </summary>
        public static string locale = "ru";


        /// <summary>
        /// Set once the book has loaded; OnApplicationPause does nothing before that.
        /// </summary>
        bool isReady = false;
        /// <summary>
        /// Holds the callback of the latest OnPurchaseBook; PurchaseDone invokes it once and clears
        /// it, so a newer purchase replaces an unfinished one's callback.
        /// </summary>
        System.Action onPurchaseComplete;

        [Space()]
        public GameObject overlaySingleBookUI;
        public UIUserID overlayUserId;


        [SerializeField] private UserPreferences _userPreferences;

    /***************************************
	 * Bonus
	 ***************************************/ 
        public string ReceivedBookBonus
        {
            get { return UserPreferences.instance.prefs.Get<string>("receivedBookBonuses"); }
            set { UserPreferences.instance.prefs.Set("receivedBookBonuses", value); }
        }

        public string ReceivedStoreBonus
        {
            // Null or empty until OnApplicationPause grants the store bonus and stores bookId
            // here; DelayedInit checks it for null.
            get { return UserPreferences.instance.prefs.Get<string>("receivedStoreBonuses"); }
            set { UserPreferences.instance.prefs.Set("receivedStoreBonuses", value); }
        }

        public void SaveBonusState(Action<bool> onComplete = null)
        {
            // Copies both bonus strings into one table and hands it to the account manager, which
            // reports back through onComplete.
            Hashtable data = new Hashtable();
            data.AddValue<string>("receivedBookBonuses", ReceivedBookBonus);
            data.AddValue<string>("receivedStoreBonuses", ReceivedStoreBonus);
            accountManager.SetPreferences(data, onComplete);
        }

    /***************************************
	 * Bonus
	 ***************************************/ 
        public bool bonusShowed
        {
            get { return UserPreferences.instance.prefs.Get<bool>("bonusShowed", false); }
            set { UserPreferences.instance.prefs.Set("bonusShowed", value); }
        }

        public bool canBePresented
        {
            get { return UserPreferences.instance.prefs.Get<bool>("canBePresented", false); }
            set { UserPreferences.instance.prefs.Set("canBePresented", value); }
        }

        /// <summary>
        /// Set only after the account initializes successfully; until then isStoreInstalled returns
        /// true and IsFirstInstalled returns false.
        /// </summary>
        private bool synced;
        public StoreSchemeDetections[] storeSchemes;
        public StoreSchemeDetections[] otherAppSchemes;

        void Start()
        {
            // Locale and data loading wait 0.3 s, and the locale is applied to the player before
            // the book data starts loading.
            Tween.Delay(0.3f, () => {     
                LocalizePlayerLocale();
                player.locale = locale;
                if (canLoadGameOnAwake)
                {
                    LoadData();
                }
            }).Start();

            // One touch at a time and a 60 fps cap for the whole app.
            Input.multiTouchEnabled = false;
            Application.targetFrameRate = 60;
            UserPreferences.instance.metricEvents.StartBookStore();
            UserPreferences.instance.metricEvents.SendDeviceInfo();
            // Runs alongside the delayed load; loading the book does not wait for account setup.
            StartCoroutine(DelayedInit());
        }

        void Awake()
        {
            // Both static references point here, so shared store code finds this subclass.
            instance = this;
            global::BookStore.BookStore.instance = this;

            //BIND EVENTS
            player.playerStoreBinding.onPurchaseBook += OnPurchaseBook;
            player.playerStoreBinding.onOpenUrl += OnOpenUrl;
            player.playerStoreBinding.isRated += IsRated;
            player.playerStoreBinding.onOpenSocialPage += OnOpenSocialPage;
            player.playerStoreBinding.onRate += OnRate;
            // Plain assignment replaces any earlier handler for this one, while the others are
            // added with +=.
            player.playerStoreBinding.isBookPurchased = IsBookPurchased;

            if (overwritePriceButton)
                player.playerStoreBinding.currentBookPrice += this.CurrentBookPrice;

            player.playerStoreBinding.isPurchased += IsPurchased;
            player.playerStoreBinding.onPurchase += OnPurchase;
            player.playerStoreBinding.onRestorePurchases += OnRestorePurchases;
        }

        #region language localization
        private void LocalizePlayerLocale()
        {
            // Only "Russian" maps to ru; any other language, including an unknown one, gets en.
            switch (_userPreferences.Language)
            {
                case "Russian":
                    locale = "ru";
                    break;
                case "English":
                    locale = "en";
                    break;
                default:
                    locale = "en";
                    break;
            }
        }
    #endregion


        IEnumerator DelayedInit()
        {
            // Polls once a second with no limit, so account setup waits for connectivity
            // indefinitely.
            while (!Misc.Misc.InternetAvailable())
            {
                yield return new WaitForSeconds(1.0f);
            }

            AccountManager.instance.Initialize((success) =>
            {
                NDebug.Log("User id: " + UserPreferences.instance.UserID);
                if(overlaySingleBookUI != null)
                {
                    // The overlay is shown whether or not initialization succeeded.
                    overlaySingleBookUI.SetActive(true);
                }

                if (success)
                {
                    synced = true;

                    // Unlocks the book at startup when no store bonus is recorded yet, the bonus
                    // was shown, the store app is detected and presenting is allowed; the bonus
                    // itself is not recorded here.
                    if (ReceivedStoreBonus == null && bonusShowed && isStoreInstalled() && instance.canBePresented)
                    {
                        this.currentBook.IsPurchased = true;
                    }
                }
            });
        }

        void Update()
        {
            // Back-button priority: ignore it while loading, then close the store popup, then
            // close the player popup with its price text hidden at once. Next, step back a scene
            // when a main menu is set and another scene is showing, then show the exit popup, and
            // quit only when none of these apply.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (player.loading)
                    return;

                if (currentPopup != null)
                {
                    currentPopup.Hide();
                    currentPopup = null;
                }
                else if (player.GetCurrentPopup() != null)
                {
                    player.HidePopup();
                    UIController.instance.priceText.Hide(0);
                }
                else if (player.project.mainMenuScene != null && player.GetCurrentScene() != player.project.mainMenuScene)
                {
                    ScenesManager.instance.LoadPreviousScene();
                }
                else if (exitPopup != null)
                {
                    exitPopup.Show();
                }
                else
                {
                    Application.Quit();
                }
            }
        }

        void LoadData()
        {
            NDebug.Log("Assign book data");
            // The Book is built from a table holding only its key.
            this.currentBook = new Book(new Hashtable().AddValue("key", bookId));

            NDebug.Log("Start Loading data");
            loadingScreen.Show(() =>
            {
                // With a configured in-app, a one-entry data set is built and the book loads at
                // once without waiting for assets.
                if (InApp != null && !string.IsNullOrEmpty(InApp.id))
                {
                    this.data = new Data();
                    this.data.inApps = new Dictionary<string, InAppPurchase>();
                    this.data.inApps.Add(InApp.id, InApp);

                    billing.Init();
                    if (InApp != null && !string.IsNullOrEmpty(InApp.id))
                    {
                        StartCoroutine(LoadBook()); // Skip loading data;
                    }

                }


                // Runs in both cases: loaded data replaces the one-entry set and billing is
                // initialized with it, but the book loads here only when no in-app was configured.
                // If data comes back null and there is no in-app, the book is not loaded.
                assetsManager.LoadData((Data data, bool updated) =>
                {
                    NDebug.Log("AssetsManager loaded:" + data);
                    if (data != null)
                    {
                        this.data = data;
                        // The suffix is fixed to ru regardless of the chosen locale.
                        data.LanguageSuffix = "ru";

                        billing.Init();

                        if (InApp == null || string.IsNullOrEmpty(InApp.id))
                        {
                            StartCoroutine(LoadBook());
                        }
                    }
                });
                
            });
        }

        public IEnumerator LoadBook()
        {
            yield return new WaitForSeconds(0.5f);
            // Loads the book named single from the out folder under streaming assets; the callback
            // closes the store canvas and loading screen and marks the store ready.
            player.Load("single", Application.streamingAssetsPath + "/out", () =>
            {
                NDebug.Log("Book is purchased:" + IsBookPurchased());
                storeCanvas.gameObject.SetActive(false);
                isReady = true;

                loadingScreen.Hide();
            });
        }

        void OnApplicationPause(bool paused)
        {
            // Only on resume, after loading, once the bonus has been shown and with internet; the
            // processing screen covers the refresh.
            if (!paused && currentBook != null && player != null && bonusShowed && isReady && Misc.Misc.InternetAvailable())
            {
                processingScreen.Show(() =>
                {
                    accountManager.GetAllData((bool success) =>
                    {
                        NDebug.Log("Data refreshed with status:" + success);
                        if (success)
                        {
                            // Grants the store bonus once: when none is recorded and the store app
                            // is detected, it stores bookId, reports the event with the store URL
                            // and saves to the account.
                            if (string.IsNullOrEmpty(ReceivedStoreBonus) && isStoreInstalled())
                            {
                                ReceivedStoreBonus = bookId;
                                Hashtable data = new Hashtable();
                                data.AddValue("book", currentBook.key);
                                data.AddValue("storeUrl", appSchemeUrl);
                                UserPreferences.instance.SendEvent("bonus_received/store", data);
                                SaveBonusState();
                            }

                            // Runs on every successful refresh, so a bonus recorded on an earlier
                            // resume still unlocks the book.
                            if (!currentBook.IsPurchased && ReceivedStoreBonus == bookId)
                            {
                                currentBook.IsPurchased = true;
                            }

                            Scene currentPopup = player.GetCurrentPopup();
                            // After any successful refresh, an open purchase popup is closed.
                            if (currentPopup != null && currentPopup.popup != null && currentPopup.popup is BookPlayer.Popups.PurchasePopup)
                            {
                                player.HidePopup(() =>
                                {
                                });
                            }
                        }
                        // Hidden on both success and failure.
                        processingScreen.Hide(0.25f, 0.0f);
                    });
                });
            }
        }

        public string appSchemeUrl
        {
            get
            {
                // First scheme for the running platform; empty string when none matches.
                StoreSchemeDetections scheme = Array.Find(instance.storeSchemes, _scheme => _scheme.platform == Application.platform);

                if (scheme == null)
                    return string.Empty;

                return scheme.schemeURL;
            }
        }

        public bool isBundleInstalled(string bundle)
        {
            // Other platforms report not installed without any Java call.
            if (Application.platform != RuntimePlatform.Android)
                return false;

            bool exists = false;

            try
            {
                AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject ca = up.GetStatic<AndroidJavaObject>("currentActivity");

                AndroidJavaObject packageManager = ca.Call<AndroidJavaObject>("getPackageManager");
                // getApplicationInfo throws for an unknown package, which surfaces as an
                // AndroidJavaException and lands in the catch; reaching the label lookup means the
                // package exists.
                AndroidJavaObject launchIntent = packageManager.Call<AndroidJavaObject>("getApplicationInfo", bundle, 0);
                AndroidJavaObject appInfo = packageManager.Call<AndroidJavaObject>("getApplicationLabel", launchIntent);
                string appName = appInfo.Call<string>("toString");
                exists = true;
                //if we reach this far, then the bundle id exists.
            }
            catch (AndroidJavaException e) //this will trigger if the bundle id does not exist.
            {
                exists = false;
                Debug.Log("-----------------");
                Debug.LogException(e);
            }
            Debug.Log("isBundleInstalled:" + bundle + "  =" + exists);
            return exists;
        }

        public static bool isStoreInstalled()
        {
            // Before the account has synced, the store counts as installed.
            if(!instance.synced)
            {
                return true;
            }

            if(instance == null)
            {
                return false;
            }

            StoreSchemeDetections scheme = Array.Find(instance.storeSchemes, _scheme => _scheme.platform == Application.platform);

            if (scheme == null)
                return false;

            // Checks the package id first and falls back to whether the scheme URL can be opened.
            if (!string.IsNullOrEmpty(scheme.bundleID) && instance.isBundleInstalled(scheme.bundleID))
                return true;

            return isAppInstalled(scheme.schemeURL);
        }

        /// <summary>
        /// Asks the Java helper whether the URL scheme can be opened; non-Android always gives
        /// false.
        /// </summary>
        public static bool isAppInstalled(string urlScheme)
        {
            bool ret = false;
            if (Application.platform == RuntimePlatform.Android)
            {
                try
                {
                    using (AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                    {
                        using (AndroidJavaObject ca = up.GetStatic<AndroidJavaObject>("currentActivity"))
                        {
                            AndroidJavaClass fl = new AndroidJavaClass("com.alsanix.misc.Misc");
                            ret = fl.CallStatic<bool>("canOpenURL", ca, urlScheme);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception from the Java side counts as false.
                    Debug.LogException(e);
                    ret = false;
                }
            }
            return ret;
        }

        public static bool openInstalledApp(string bundleId)
        {
            bool ret = false;
            if (Application.platform == RuntimePlatform.Android)
            {
                try
                {
                    using (AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                    {
                        using (AndroidJavaObject ca = up.GetStatic<AndroidJavaObject>("currentActivity"))
                        {
                            AndroidJavaClass fl = new AndroidJavaClass("com.alsanix.misc.Misc");
                            // Returns whatever the Java helper reports; non-Android platforms and
                            // exceptions give false.
                            ret = fl.CallStatic<bool>("openPackage", ca, bundleId);
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    ret = false;
                }
            }
            return ret;
        }

        public void OnPurchaseBook(BookPlayer.PlayerStoreBinding.PurchaseType purchaseType, Action onComplete)
        {
			Debug.Log("PURCHASE");
            onPurchaseComplete = onComplete;
            NDebug.Log("OnPurchaseBook");

            //API event. Begin purchase
            UserPreferences.instance.SendEvent("purchase/start", new Hashtable().AddValue("book", currentBook.key));

            // The purchase itself only starts after the parents gate passes; cancelling still runs
            // PurchaseDone, so the caller's callback fires.
            parentsGatePopup.Show(
                // On success
                () =>
                {
                    NDebug.Log("On Parents GatePopup: showed: " + BookInAppId());
                    Purchase(BookInAppId());
                },
                // On cancel
                () =>
                {
                    PurchaseDone();
                });
        }

        public string CurrentBookPrice()
        {
            // Price text comes from billing for the configured in-app id.
            return billing.CurrentBookPrice(BookInAppId());
        }

        public void OnOpenUrl(string url)
        {
            if(url.StartsWith("sendEvent://"))
            {
                string ev = url.Replace("sendEvent://", string.Empty);
                if(ev.Contains(":"))
                {
                    string[] parts = ev.Split(',');

                    Hashtable data = new Hashtable();
                    for(int i = 1; i < parts.Length; i ++)
                    {
                        if(!parts[i].Contains(":"))
                        {
                            continue;
                        }

                        string[] sd = parts[i].Split(':');
                        data.Add(sd[0], sd[1]);
                    }

                    UserPreferences.instance.SendEvent(parts[0], data);
                }
                else
                {
                    UserPreferences.instance.SendEvent(ev);
                }
            }
            else if(url.StartsWith("purchase://"))
            {
                if(url.Contains("restore"))
                {
                    RestorePurchases();
                }
            }
            else
            {
                parentsGatePopup.Show(
                () =>
                {
                    // Other URLs open only after the parents gate; cancelling does nothing.
                    OpenUrlOrApp(url.Trim());
                },
                () =>
                {

                });
            }
        }

        public void OpenUrlOrApp(string url)
        {
            // Looks up the exact URL among otherAppSchemes; an installed app is preferred by
            // bundle id, then by URL scheme, and the browser is the fallback.
            StoreSchemeDetections scheme = Array.Find(instance.otherAppSchemes, _scheme => _scheme.url == url);
            string app = null;
            if (scheme != null)
            {
                if (!string.IsNullOrEmpty(scheme.bundleID) && instance.isBundleInstalled(scheme.bundleID))
                {
                    app = scheme.bundleID;
                }
                else if (isAppInstalled(scheme.schemeURL))
                {
                    app = scheme.schemeURL;
                }
            }
            if (string.IsNullOrEmpty(app))
            {
                Application.OpenURL(url);
            }
            else
            {
                openInstalledApp(app);
            }
        }

        bool IsRated()
        {
            return preferences.RateUs;
        }
        public void OnRate(string url, Action onComplete)
        {
            parentsGatePopup.Show(
                () =>
                {
                    Application.OpenURL(url.Trim());

                    // The rated flag is set as soon as the page is opened, and the event records
                    // the page index plus the scene name when a scene is current.
                    preferences.RateUs = true;

                    //API event. RateUs
                    Hashtable eventData = new Hashtable();
                    eventData.Add("scene_index", player.GetCurrentPageIndex());
                    Scene currentScene = player.GetCurrentScene();
                    if (currentScene != null)
                    {
                        eventData.Add("scene_name", currentScene.data.Get<string>("name"));
                    }
                    UserPreferences.instance.SendEvent("rate", eventData);

                    if (onComplete != null)
                        onComplete();
                },
                () =>
                {
                    if (onComplete != null)
                        onComplete();
                });
        }
        public void OnOpenSocialPage(string url, Action onComplete)
        {
            // onComplete runs whether the gate passes or is cancelled.
            parentsGatePopup.Show(
                () =>
                {
                    Application.OpenURL(url.Trim());
                    if (onComplete != null)
                        onComplete();
                },
                () =>
                {
                    if (onComplete != null)
                        onComplete();
                });
        }

        //-------------------------------------------
        public string BookInAppId()
        {
            // Empty string when the in-app has no id, so callers never get null.
            if (string.IsNullOrEmpty(InApp.id))
                return string.Empty;
            return InApp.id;
        }

        public bool IsBookPurchased()
        {
            // Purchase state only moves to true here: data can set the flag but never clears it.
            if (data != null && data.GetIsPurchased(BookInAppId()))
            {
                currentBook.IsPurchased = true;
            }

            return currentBook.IsPurchased;
        }

        public bool IsFirstInstalled()
        {
            // Already-purchased books and an unsynced account never count as a first install.
            if(currentBook.IsPurchased || !synced)
            {
                return false;
            }

            bool isFirst = true;

            Array vals = Enum.GetValues(typeof(BUILDS_INAPPS));
            for (int i = 0, len = vals.Length; i < len; i++)
            {
                string bundleName = GetBundleName(vals.GetValue(i).ToString(), true) + "://";
                // The entry for this build is skipped, and the first other installed app ends the
                // search.
                if (this.current_build_inapp.ToString() == vals.GetValue(i).ToString())
                    continue;

                if (isAppInstalled(bundleName))
                {
                    NDebug.Log("Detected other application:" + bundleName);
                    isFirst = false;
                    break;
                }
            }

            return isFirst;
        }

        public override void RestorePurchases()
        {
            parentsGatePopup.Show(
                // On success
                () =>
                {
                    processingScreen.Show();
                    // The first callback hides the processing screen when the restore finishes;
                    // the second marks the book purchased when something is restored.
                    billing.RestorePurchases(() =>
                    {
                        //Action on complete
                        processingScreen.Hide(0.25f, 0.0f);
                    }, () =>
                    {
                        //IAP Restored
                        this.currentBook.IsPurchased = true;
                    });
                }
            );
        }

        void Purchase(string id)
        {
            NDebug.Log("Purchasing:" + id);

            // Success, failure and cancel each report their own event and then finish through
            // PurchaseDone.
            billing.Purchase(id, () =>
                {
                    this.currentBook.IsPurchased = true;
                    //API EVENT. Book Purchased
                    UserPreferences.instance.SendEvent("purchase/success", new Hashtable().AddValue("book", currentBook.key));

                    PurchaseDone();
                },
                () =>
                {
                    //Fail
                    UserPreferences.instance.SendEvent("purchase/failed", new Hashtable().AddValue("book", currentBook.key));

                    PurchaseDone();
                },
                () =>
                {
                    UserPreferences.instance.SendEvent("purchase/canceled", new Hashtable().AddValue("book", currentBook.key));

                    //CANCEL
                    PurchaseDone();
                });
        }

        void PurchaseDone()
        {
            if (onPurchaseComplete != null)
                onPurchaseComplete();
            onPurchaseComplete = null;
        }

        public static string GetBundleName(string name, bool isUrlSceheme = false)
        {
            // Lower-cases the name, turns underscores into dots, adds .locale unless the locale is
            // ru, and drops every dot for URL schemes. Example: toonbox_kitnkate_preparations with
            // en gives toonbox.kitnkate.preparations.en, or toonboxkitnkatepreparationsen as a
            // scheme.
            string result = name.ToLower().Replace('_', '.');
            if (locale != "ru")
                result += "." + locale;

            if (isUrlSceheme)
            {
                result = result.Replace(".", string.Empty);
            }

            Debug.Log(result + " / "+ isUrlSceheme);
            return result;
        }

        #region Hitmen_code
        void OnEnable()
        {
            // The screen stays awake while this component is enabled and returns to the system
            // setting when it is disabled.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        void OnDisable()
        {
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }
        #endregion

        //NEW IAP
        public bool IsPurchased(string key)
        {
            // False until data is loaded.
            return data != null && data.GetIsPurchased(key);
        }
        public void OnPurchase(string id, Action<bool> onComplete = null)
        {
            // Without internet, the connection popup shows and onComplete is not called.
            if (!Misc.Misc.InternetAvailable())
            {
                connectionErrorPopup.Show();
                return;
            }

            Debug.Log("|" + id + "|");
            parentsGatePopup.Show(
                // On success
                () =>
                {
                    processingScreen.Show();
                    // The same table carries the in-app id for all three outcome events.
                    Hashtable data = new Hashtable();
                    data.AddValue<string>("inapp_id", id);
                    billing.Purchase(id, () =>
                            {
                                Debug.Log("Purchase successed");
                                // A successful in-app purchase of any id unlocks the current book.
                                this.currentBook.IsPurchased = true;
                                UserPreferences.instance.SendEvent("inapp_purchase/success", data);
                                if (onComplete != null)
                                    onComplete(true);

                                processingScreen.Hide(0.25f, 0.0f);
                            },
                        () =>
                            {
                                Debug.Log("Purchase failed");
                                UserPreferences.instance.SendEvent("inapp_purchase/failed", data);
                                if (onComplete != null)
                                    onComplete(false);

                                processingScreen.Hide(0.25f, 0.0f);
                            },
                        () =>
                            {
                                Debug.Log("Purchase canceled");
                                UserPreferences.instance.SendEvent("inapp_purchase/canceled", data);
                                if (onComplete != null)
                                    onComplete(false);

                                processingScreen.Hide(0.25f, 0.0f);
                            });
                }
            );
        }
        public void OnRestorePurchases(Action<bool> onComplete = null)
        {
            // Same internet guard as OnPurchase; this restore path only ever reports true.
            if (!Misc.Misc.InternetAvailable())
            {
                connectionErrorPopup.Show();
                return;
            }

            parentsGatePopup.Show(
                    // On success
                    () =>
                    {
                        processingScreen.Show();
                        billing.RestorePurchases(() =>
                        {
                            //Action on complete
                            processingScreen.Hide(0.25f, 0.0f);
                        }, () =>
                        {
                            //IAP Restored
                            if (onComplete != null)
                                onComplete(true);
                        });
                    }
                );
        }
    }
}
