/*
 * Keeps per-user settings, sign-in and subscription state, and a queue of analytics events, all
 * stored in Prefs.Data stores that are loaded once in Init and written by Save. Awake publishes
 * the component through the static instance and loads the stores. Lifecycle callbacks (enable,
 * disable, pause, quit) count sessions, record open, pause, resume and close events, and flush the
 * stores. SetEvent writes each event into prefsToSync under a new GUID and also reports it to
 * AppMetrica. A sync caller then reads a bounded batch through GetSyncEvents and drops the
 * accepted keys with RemoveSyncedEvents.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BookStore.Misc;
using BookStore.Single;

namespace BookStore
{
    public class UserPreferences : MonoBehaviour
    {
        /// <summary>
        /// Cleared whenever ScenesManager reports that the main menu has loaded; nothing shown here
        /// sets it to true.
        /// </summary>
        public bool isStartFromDino;

        public static UserPreferences instance;

        [UnityEngine.HideInInspector]
        public int dinoEnterCountInSession;

        public MetricEvents metricEvents;
        public bool enableAnalytics = true;

        /// <summary>
        /// Unix time of the last OnDisable, compared in OnEnable to decide whether a new session
        /// starts; it starts at 0, so the first OnEnable always counts one.
        /// </summary>
        private int timeStamp;
        /// <summary>
        /// Running counter stamped on each event by SetEvent and reset to 0 when a new session
        /// starts, so events can be ordered within a session.
        /// </summary>
        private int eventIndex;

        /// <summary>
        /// Main store for settings; most properties below read and write it, and Save writes it
        /// only when it is dirty.
        /// </summary>
        [System.NonSerialized]
        public Prefs.Data prefs;
        [System.NonSerialized]
        public Prefs.Data bookPrefs;
        /// <summary>
        /// Queue of pending analytics events keyed by GUID, filled by SetEvent and emptied by
        /// RemoveSyncedEvents.
        /// </summary>
        [System.NonSerialized]
        public Prefs.Data prefsToSync;
        /// <summary>
        /// Scratch store rebuilt by PrepareToSync on every GetSyncEvents call.
        /// </summary>
        [System.NonSerialized]
        public Prefs.Data tmpPrefs;

        public event System.Action onLanguageChange;

        public string Language {
            get {
                return prefs.Get("language", string.Empty);
            }
            // The value is stored and applied to I2 only when the localization manager knows it,
            // but onLanguageChange is raised for any value that differs from the current one, even
            // an unknown one.
            set {
                if (Language != value) 
                {
                    // if code fails, will not set empty string
                    if (I2.Loc.LocalizationManager.HasLanguage(value))
                    {
                        prefs.Set("language", value);
                        prefs.Save();

                        I2.Loc.LocalizationManager.CurrentLanguage = value;
                    }

                    if (onLanguageChange != null)
                    {
                        onLanguageChange();
                    }
                }
            }
        }
            
        public string Avatar{
            get{ 
                return prefs.Get("avatar", "avatars/avatars_3.png");
            }

            // Writes and saves only when the value differs from the stored one, so setting the
            // same path again costs no disk write.
            set{
                if (Avatar != value) {
                    prefs.Set("avatar", value);
                    Save();
                }
            }
        }

        /// <summary>
        /// Like most setters below that do not call Save, the value stays in memory until the next
        /// Save, which OnDisable, pause and quit all trigger.
        /// </summary>
        public int rateShowCount{
            get{return prefs.Get("rate_show_count", 0);}
            set{prefs.Set("rate_show_count", value);}
        }
        

        public string userKey {
            get {
                return prefs.Get<string>("user_key", null);
            }
            set {
                prefs.Set("user_key", value);
                Save();
            }
        }

        public string UserID {
            get{return prefs.Get<string>("user_id", string.Empty);}
            set{prefs.Set("user_id", value);}
        }

        public int PartnerID {
            get{return prefs.Get<int>("partner_id", 0);}
            set{prefs.Set("partner_id", value);}
        }

        public bool isSignedIn {
            get{return prefs.Get<bool>("user_sign_in", false);}
            set{prefs.Set("user_sign_in", value);}
        }

        public string UserEmail {
            get{return prefs.Get<string>("user_email", string.Empty);}
            set{prefs.Set("user_email", value);}
        }

        public bool isSignedWithSocialNetwork {
            get{return prefs.Get<bool>("signed_with_social_network", false);}
            set{prefs.Set("signed_with_social_network", value);}
        }

        public int Session {
            get{return prefs.Get<int>("app-session", 0);}
            // Session++ in OnEnable lands here: session 1 also queues an "app/install" event with
            // screen and hardware details, then every session queues a "session" event before the
            // stores are saved.
            set{
                prefs.Set("app-session", value);

                if(value == 1){
                    var systemInfo = new Hashtable().AddValues(
                        "Screen.width",Screen.width,
                        "Screen.height",Screen.height,
                        "systemMemorySize",SystemInfo.systemMemorySize,
                        "graphicsDeviceName",SystemInfo.graphicsDeviceName,
                        "graphicsMemorySize",SystemInfo.graphicsMemorySize,
                        "deviceModel",SystemInfo.deviceModel,
                        "operatingSystem",SystemInfo.operatingSystem

                    );
                    SendEvent("app/install",new Hashtable().AddValues(
                        "version",Application.version,
                        "systemInfo",systemInfo
                    ));
                }

                SendEvent("session",new Hashtable().AddValue("session",value));
                Save();
            }
        }

        public bool isRated {
            get{return Prefs.Get<bool>("is_rated", false);}
            set{Prefs.Set("is_rated", value);}
        }

        public bool likeApp{
            // The key includes Application.version, so each new app version starts again from the
            // default of true.
            get{return prefs.Get<bool>("like_app_" + Application.version, true);
            }set{prefs.Set("like_app_" + Application.version, value);
                Save();
            }
        }

        public int serverSyncTime{
            get{return prefs.Get<int>("server_time", 0);}
            // Stores the server time together with the device clock at that moment, so
            // currentServerTime can move the server value forward by the time that has passed
            // locally.
            set{
                prefs.Set("server_time", value);
                prefs.Set("device_sync_time", UnixTimeNow());
                Save();
            }
        }

        public int currentServerTime{
            // Example: server time 1000 stored when the device clock read 500; at device time 560
            // this returns 560 - 500 + 1000 = 1060.
            get{return UnixTimeNow() - prefs.Get<int>("device_sync_time", 0) + serverSyncTime;}
        }

        public bool isBuyingUser{
            get{return prefs.Get<bool>("is_buying_user", false);}
            set{prefs.Set("is_buying_user", value);}
        }


        public int AppVersion{
            get{return 1;}
        }

        public bool NeedToUpdateApp{
            get{return prefs.Get<bool>("need_to_update_app", false);}
            set{
                prefs.Set("need_to_update_app", value);
                Save();
            }
        }
            
        public string OperationSystemInfo {
            get {
                return GetOperationSystemInfo();
            }
        }
        

        /// <summary>
        /// Init runs here, before any Start, so other components reading the properties from their
        /// own Start see loaded stores.
        /// </summary>
        void Awake () {
            instance = this;
            Init();
            metricEvents = new MetricEvents();

            ScenesManager.onMainMenuLoaded += OnMainMenuLoaded;
        }

        void Start()
        {
            LocalizeUnityTexts();
        }

        void LocalizeUnityTexts()
        {
            // With no stored language the system language is passed through the Language setter,
            // which stores it only if I2 supports it; otherwise the stored one is just applied to
            // I2.
            if (string.IsNullOrEmpty(Language))
            {
                Language = Misc.Misc.GetCurrentSystemLanguage();
            } else
            {
                I2.Loc.LocalizationManager.CurrentLanguage = Language;
            }
        }
        
        void OnMainMenuLoaded()
        {
            isStartFromDino = false;
        }

        /// <summary>
        /// Each store is written only when dirty, so calling this often is cheap.
        /// </summary>
        public void Save(){
            if(prefs.dirty) prefs.Save();
            if(prefsToSync.dirty) prefsToSync.Save();
            if(bookPrefs.dirty) bookPrefs.Save();
        }

        public void Init(){
            // The null check makes repeated calls harmless; all four stores are loaded together
            // the first time only.
            if (prefs == null) {
                prefs = Prefs.Load ("user-prefs", false);
                prefsToSync = Prefs.Load ("user-prefs-sync", false);
                bookPrefs = Prefs.Load ("user-book-prefs", false);
                tmpPrefs = Prefs.Load("user-prefs-tmp", true);
            }
        }

        void OnDisable(){
            Save ();
            Prefs.Save ();
            timeStamp = UnixTimeNow ();
        }

        void OnEnable(){
            // A new session is counted only when more than 300 seconds (five minutes) have passed
            // since OnDisable; shorter gaps continue the current session and keep eventIndex
            // running.
            if (Math.Abs (UnixTimeNow () - timeStamp) > 300) {
                eventIndex = 0;
                Session++;
            }

            if(!IsNewUser){
                NDebug.Log("is old User");
            }
        }

        void OnApplicationQuit(){
            SetEvent("close",null);
            Save();
            Prefs.Save();
        }

        /// <summary>
        /// True only until the first OnApplicationPause, so the first callback is reported as
        /// "open" rather than "resume".
        /// </summary>
        private bool isOpened = true;

        /// <summary>
        /// Data is flushed on pause only, not on resume, because the app may be killed while in the
        /// background.
        /// </summary>
        void OnApplicationPause(bool paused){
            
            if (isOpened) {
                SetEvent ("open", null);
            } else {
                SetEvent (paused ? "pause" : "resume", null);
            }
            isOpened = false;

            if(paused){
                Save();
                Prefs.Save();
            }
        }

        public static readonly int FREE_SUBSCRIPTION_NOTIFICATION_ID = 463;

        /// <summary>
        /// Runs on Android only and does nothing on other platforms; any Java-side failure is
        /// logged and swallowed, so callers get no error.
        /// </summary>
        public void ScheduleNotification(int notificationID, string title, string message, int delay, bool noclear = true)
        {
            NDebug.Log("ScheduleNotification: " + title);
            if (Application.platform == RuntimePlatform.Android)
            {
                try
                {
                    using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                    using (AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        var notification = new AndroidJavaClass("com.alsanix.localpushnotification.NotificationPublisher");

                        notification.CallStatic("ScheduleNotification", activity, notificationID, title, message, delay, noclear);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }


        /// <summary>
        /// Same platform guard and error handling as ScheduleNotification, with the same
        /// notificationID used to match the scheduled one.
        /// </summary>
        public void CancelScheduledNotification(int notificationID)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                try
                {
                    using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                    using (AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        var notification = new AndroidJavaClass("com.alsanix.localpushnotification.NotificationPublisher");

                        notification.CallStatic("CancelNotification", activity, notificationID);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
        
        #region Sync:

        public void RateBook(string bookId, float rate) {
        }

        /// <summary>
        /// Copies queued events into tmpPrefs, stopping once 901 entries are copied (count 0
        /// through 900), so a single sync batch stays bounded; Hashtable order is unspecified, so
        /// which events go first is not defined.
        /// </summary>
        void PrepareToSync(){
            tmpPrefs.DeleteAll();
            Hashtable data = prefsToSync.GetData();

            int count = 0;
            foreach(DictionaryEntry item in data) {
                if(count > 900) break;
                tmpPrefs.Set(item.Key as string, item.Value);
                count++;
            }
        }

        /// <summary>
        /// Returns a fresh batch on every call; events stay in prefsToSync until RemoveSyncedEvents
        /// deletes them, so a failed upload loses nothing.
        /// </summary>
        public Hashtable GetSyncEvents() {
            PrepareToSync ();
            return tmpPrefs.GetData ();
        }

        /// <summary>
        /// Only the keys of syncedData matter; events queued after the batch was taken keep their
        /// own GUID keys and survive.
        /// </summary>
        public void RemoveSyncedEvents(Hashtable syncedData){
            foreach(DictionaryEntry entry in syncedData) {
                prefsToSync.DeleteKey(entry.Key as string);
            }

            Save();
        }

        #endregion

        #region Events:

        public void SendEvent(string eventName){
            SetEvent (eventName, null);
        }

        public void SendEvent(string eventName, Hashtable eventParams){
            SetEvent (eventName, null, null, null, eventParams);
        }

        /// <summary>
        /// With analytics disabled nothing is queued or reported and eventIndex does not advance.
        /// The book id is read from SingleStore.instance on every call, so that instance must
        /// already exist.
        /// </summary>
        public void SetEvent(string eventName, string bookKey = null, string collectionKey = null, string purchasableKey = null, Hashtable eventParams = null)
        {
            if (!enableAnalytics) return;

            var data = new Hashtable();
            data.Add("event", eventName);
            data.Add("eventIndex", eventIndex++);
            data.Add("timestamp", UnixTimeNow() );

            data.Add("book", SingleStore.instance.bookId);

            if(eventParams != null) data.Add("params", eventParams);

            // A fresh GUID key per event keeps events that share a name from overwriting each
            // other in the queue.
            prefsToSync.Set(Guid.NewGuid().ToString(), data);

            NDebug.Log("Sending Event: " + eventName + " / " + JSON.JsonEncode( data ));
            AppMetrica.Instance.ReportEvent(eventName, data.ToDictionary());
        }

        #endregion

        #region User Functions

        public string GetDeviceID(){
            // The editor returns a fixed string so that editor runs share one device ID.
            if(Application.isEditor) return "vxa-20-02-2017-13";

            string cuid = SystemInfo.deviceUniqueIdentifier;

            // On Android the Settings.Secure android_id replaces Unity's deviceUniqueIdentifier;
            // the Java objects are disposed in the reverse order of creation.
            if(Application.platform == RuntimePlatform.Android){
                string android_id = "";
                AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
                AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
                android_id = secure.CallStatic<string>("getString", contentResolver, "android_id");
                secure.Dispose();
                contentResolver.Dispose();
                currentActivity.Dispose();
                up.Dispose();

                cuid = android_id;
            }
            return cuid;
        }
        
        /// <summary>
        /// Cuts the string at the character before the first "/", dropping the space before the
        /// slash. Example: "Android OS 8.0 / API-26" has "/" at index 15, so find is 14 and
        /// "Android OS 8.0" is returned. Without a slash find is -2 and the string is returned
        /// unchanged.
        /// </summary>
        public string GetOperationSystemInfo(){
            string os = SystemInfo.operatingSystem;
            int find = os.IndexOf("/") - 1;
            if(find > 0) os = os.Substring(0, find);
            return os;
        }
        #endregion

        #region Time:

        public int UnixTimeNow(){
            return UnixTime(DateTime.UtcNow);
        }

        /// <summary>
        /// The int cast drops fractional seconds; the epoch is built with DateTimeKind.Utc to match
        /// the DateTime.UtcNow passed in by UnixTimeNow.
        /// </summary>
        public int UnixTime(DateTime date){
            return (int)(date - new DateTime(1970, 1, 1, 0,0,0,DateTimeKind.Utc)).TotalSeconds;
        }

        /// <summary>
        /// Formats a Unix time as day, Russian month name in the genitive and year, in UTC; for
        /// example 0 gives "1 Января 1970 года".
        /// </summary>
        public string DateString(int seconds){
            var leprakon_date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            leprakon_date = leprakon_date.AddSeconds(seconds);

            string date = leprakon_date.Day + " ";

            switch (leprakon_date.Month) {
            case 1:
                date += "Января ";
                break;
            case 2:
                date += "Февраля ";
                break;
            case 3:
                date += "Марта ";
                break;
            case 4:
                date += "Апреля ";
                break;
            case 5:
                date += "Мая ";
                break;
            case 6:
                date += "Июня ";
                break;
            case 7:
                date += "Июля ";
                break;
            case 8:
                date += "Августа ";
                break;
            case 9:
                date += "Сентября ";
                break;
            case 10:
                date += "Октября ";
                break;
            case 11:
                date += "Ноября ";
                break;
            case 12:
                date += "Декабря ";
                break;
            }

            date +=leprakon_date.Year + " года";

            return date;
        }
        #endregion

        #region Subscriptions:

        /// <summary>
        /// Strict comparison: with no stored expiry (0) or at the exact expiry second this is
        /// false.
        /// </summary>
        public bool HasSubscription() {
            return UnixTimeNow() < SubscriptionExpireDate;
        }

        public bool UserM4Updated{
            get{return prefs.Get("user_m4_updated", false);}
            set{
                prefs.Set("user_m4_updated", value);
                Save();
            }
        }

        public bool HasGetTrialSubscription {
            get {
                // A signed-in user counts as having had the trial whatever the stored flag says.
                return isSignedIn || prefs.Get<bool>("has_trial_subscription", false);
            }
            set {
                prefs.Set("has_trial_subscription", value);
                Save();
            }
        }

        public bool HasGetSubscription {
            get {
                // Goes through the static instance rather than this object, so it relies on Awake
                // having run.
                return !string.IsNullOrEmpty(UserPreferences.instance.CurrentSubscription);
            }
        }

        public int SubscriptionExpireDate {
            get {
                return prefs.Get<int>("user_subscription_ExpireDate", 0);
            }
            set {
                prefs.Set("user_subscription_ExpireDate", value);
                Save();
            }
        }

        public int SubscriptionPurchaseDate {
            get {
                return prefs.Get<int>("user_subscription_PurchaseDate", 0);
            }
            set {
                prefs.Set("user_subscription_PurchaseDate", value);
                Save();
            }
        }

        public event System.Action onSubscriptionChange;
        public string CurrentSubscription {
            get {
                return prefs.Get<string>("user_subscription_inapp", string.Empty);
            }
            // Any product id containing "free" marks the trial as used, and that setter saves.
            // That Save runs before the id itself is stored here, so the new id stays unsaved
            // until the next Save.
            set {
                if (value.Contains("free")) 
                {
                    HasGetTrialSubscription = true;
                }

                prefs.Set("user_subscription_inapp", value);

                if (onSubscriptionChange != null) 
                {
                    onSubscriptionChange();
                }
            }
        }

        public bool IsCurrentSubscriptionTrial {
            get {
                // Matches ".free" with the dot, a narrower test than the "free" check in the
                // CurrentSubscription setter.
                return HasSubscription() && CurrentSubscription.Contains(".free");
            }
        }

        public bool IsCurrentSubscriptionCanceled
        {
            get {
                // At the exact expiry second neither this nor HasSubscription is true, because
                // both comparisons are strict.
                return SubscriptionExpireDate < UnixTimeNow();
            }
        }

        #endregion

        #region IsNewUser:

        /// <summary>
        /// Decided once per app version and cached under "new-user-" plus the version. Any existing
        /// "new-user-" key from another version or a "user_key" entry marks an old user. For
        /// example, after an upgrade from 1.0 to 1.1 the key "new-user-1.0" makes "new-user-1.1"
        /// false.
        /// </summary>
        public bool IsNewUser{
            get{

                if(!prefs.HasKey("new-user-"+Application.version)){

                    bool find = false;
                    Hashtable data = prefs.GetData();
                    foreach(DictionaryEntry item in data) {
                        string temp = item.Key.ToString();
                        NDebug.Log("Key: " + temp);

                        
                        if(!string.IsNullOrEmpty(temp)) {
						
                            if (temp.Contains("new-user-") || temp.Contains("user_key"))
                            {
                                prefs.Set("new-user-"+Application.version, false);
                                NDebug.Log("is old user: " + item.Key + " / ");
                                find = true;
                                Save();
                                break;
                            }
                        }
                    }

                    // Only the "old user" path saves at once; a new-user result is written in
                    // memory and reaches disk with the next Save.
                    if(!find){
                        NDebug.Log("is new user: " + Application.version);

                        prefs.Set("new-user-"+Application.version, true);
                    }


                } else {
                    NDebug.Log("found user");
                }

                return prefs.Get("new-user-"+Application.version, false);
            }
        }
        #endregion
    }
}
