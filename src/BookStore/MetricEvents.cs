/*
 * Records app usage and purchase analytics through UserPreferences.instance and keeps per-device
 * counters and flags in its prefs store, so that one-time events fire only once per install.
 * StartBookStore drives launch tracking: it stores the day of year of the first and second start,
 * and CheckSecondStart compares them. Purchases first bump per-item and total counters in UseInap,
 * then send an event that carries those counts. SendDeviceInfo sends hardware details once,
 * guarded by a stored flag. The class holds no state of its own beyond constant keys; everything
 * lives in prefs.
 */
namespace BookStore
{
    using UnityEngine;
    using System.Collections;

	public class MetricEvents {

        private const string firstStartKey = "first_start_mertic";
        private const string secondStartKey = "second_start_mertic";
        private const string totalInapUsingKey = "inap_use";
        private const string SystemInfoEventKey = "SystemInfoEvent";

		public MetricEvents()
		{

		}

        /// <summary>
        /// On the first call on a device it records the first start and sends app/first_start. On
        /// the second call it records the second start and checks whether both fell on the same
        /// day. Later calls only log.
        /// </summary>
        public void StartBookStore()
        {
            NDebug.Log("StartBookStore");
            if (FirstStarted == false)
            {
                FirstStarted = true;
                UserPreferences.instance.SetEvent("app/first_start");
            }

            else if(SecondStarted == false)
            {
                SecondStarted = true;
                UserPreferences.instance.SetEvent("app/second_start");
                CheckSecondStart();            
            }
        }

        /// <summary>
        /// The getter tests whether the key is present, not what it holds. The setter writes only
        /// on a false-to-true change, so assigning false never removes an existing flag.
        /// </summary>
        public bool FirstStarted
        {
            get
            {
                if(UserPreferences.instance.prefs.HasKey(firstStartKey) == false)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            set
            {
                if(value != FirstStarted)
                {
                    if (value == true)
                    {
                        // Only the day-of-year number (1–366) is stored, so the year plays no part
                        // in the same-day check.
                        int day = System.DateTime.Now.DayOfYear;
                        UserPreferences.instance.prefs.Set(firstStartKey, day);
                        UserPreferences.instance.Save();
                    }
                }
            }
        }

        public bool SecondStarted
        {
            get
            {
                if (UserPreferences.instance.prefs.HasKey(secondStartKey) == false)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            set
            {
                if (value != SecondStarted)
                {
                    if (value == true)
                    {
                        int day = System.DateTime.Now.DayOfYear;
                        UserPreferences.instance.prefs.Set(secondStartKey, day);
                        UserPreferences.instance.Save();
                    }
                }
            }
        }


        /// <summary>
        /// Runs only when both flags exist. For example, stored days 120 and 120 send
        /// app/second_start_in_day, while 120 and 121 send nothing.
        /// </summary>
        public void CheckSecondStart()
        {
            if(SecondStarted && FirstStarted)
            {               
                int firstStartDay = UserPreferences.instance.prefs.Get<int>(firstStartKey);
                int secondStartDay = UserPreferences.instance.prefs.Get<int>(secondStartKey);

                NDebug.Log("date1:" + firstStartDay + " date2:" + secondStartDay);
                if(firstStartDay == secondStartDay)
                {
                    UserPreferences.instance.SetEvent("app/second_start_in_day");
                }
            }
        }
       
       /// <summary>
       /// The first book ever clicked on this device is kept under first_book_click and reported
       /// once as book/click_first. Every click, including that first one, also sends book/click.
       /// </summary>
       public void BookClick(Structure.Book data)
		{
            if (UserPreferences.instance.prefs.HasKey("first_book_click") == false)
            {
                UserPreferences.instance.prefs.Set("first_book_click", data.key);
                UserPreferences.instance.SetEvent("book/click_first", data.key);
                UserPreferences.instance.Save();
            }

            UserPreferences.instance.SetEvent("book/click", data.key);
		}
		
		/// <summary>
		/// Returning users get a plain SetEvent, while new users go through SendEvent with the app
		/// version attached.
		/// </summary>
		public void Mobile_Register(bool oldUser)
		{
			if (oldUser)
				UserPreferences.instance.SetEvent("user/m4_updated");
			else
				UserPreferences.instance.SendEvent("user/new", new Hashtable().AddValue("version", Application.version));
		}
		
		/// <summary>
		/// UseInap runs before the table is built, so the reported counts already include this
		/// purchase. For example, a first buy of an id after three buys of other ids reports {id:
		/// 1} and inap_total 4.
		/// </summary>
		public void BuyCoins(string inapID)
		{
			UseInap(inapID);
			
			Hashtable hashtable = new Hashtable();
            hashtable.AddValue("InapID", inapID);
		
			Hashtable useCountTable = new Hashtable();
			useCountTable.Add(inapID, GetInapUseCount(inapID));
			// The per-item count is nested in its own table, keyed by the inapID itself.
			hashtable.Add("inap_count", useCountTable);
            hashtable.AddValue("inap_total", GetInapUseCount());
            hashtable.AddValue("user", UserPreferences.instance.UserID);

   
            UserPreferences.instance.SetEvent("inap/purchased",null,null,null,hashtable);
        }

        #region SYSTEM INFO
        /// <summary>
        /// The event name is "inap/" plus eventName, and a null or empty inapID or result is left
        /// out of the table.
        /// </summary>
        public void IAPLog(string inapID, string eventName, string result = null)
        {
            Hashtable hashtable = new Hashtable();
            if(!string.IsNullOrEmpty(inapID))
            {                
                hashtable.AddValue("InapID", inapID);
            }
            if(string.IsNullOrEmpty(result) == false)
            {
                hashtable.AddValue("result", result);
            }
            UserPreferences.instance.SetEvent("inap/" + eventName, null, null, null, hashtable);
        }

        /// <summary>
        /// The flag is written only after the event is handed to SetEvent, and once it is present
        /// this method sends nothing again.
        /// </summary>
        public void SendDeviceInfo()
        {
            if (UserPreferences.instance.prefs.HasKey(SystemInfoEventKey) == false)
            {                
                Hashtable table = new Hashtable();

                table.AddValue("operatingSystem", SystemInfo.operatingSystem);
                table.AddValue("deviceType", SystemInfo.deviceType.ToString());
                table.AddValue("deviceName", SystemInfo.deviceName);
                table.AddValue("deviceModel", SystemInfo.deviceModel);
                table.AddValue("deviceUniqueIdentifier", SystemInfo.deviceUniqueIdentifier);
                table.AddValue("graphicsDeviceID", SystemInfo.graphicsDeviceID);
                table.AddValue("graphicsDeviceName", SystemInfo.graphicsDeviceName);
                table.AddValue("graphicsDeviceType", SystemInfo.graphicsDeviceType.ToString());
                table.AddValue("graphicsDeviceVendor", SystemInfo.graphicsDeviceVendor);
                table.AddValue("graphicsDeviceVendorID", SystemInfo.graphicsDeviceVendorID);
                table.AddValue("graphicsDeviceVersion", SystemInfo.graphicsDeviceVersion);
                table.AddValue("graphicsMemorySize", SystemInfo.graphicsMemorySize);
                table.AddValue("processorType", SystemInfo.processorType);
                table.AddValue("processorCount", SystemInfo.processorCount);
                table.AddValue("systemMemorySize", SystemInfo.systemMemorySize);                
                table.AddValue("Screen", Screen.width + "/" + Screen.height);

                UserPreferences.instance.SetEvent("SystemInfo", null, null, null, table);
                UserPreferences.instance.prefs.Set(SystemInfoEventKey, true);
                // This saves the prefs store directly instead of going through
                // UserPreferences.instance.Save().
                UserPreferences.instance.prefs.Save();                
            }            
        }

        #endregion


        /// <summary>
        /// Increments both the "inap_use-"+id counter and the total counter, for example 2→3 and
        /// 5→6, then saves once for both writes.
        /// </summary>
        private void UseInap(string inapID)
		{
			int count = GetInapUseCount(inapID);
			count ++;
			UserPreferences.instance.prefs.Set("inap_use-" + inapID, count);
			int sum = GetInapUseCount();
			sum++;
			UserPreferences.instance.prefs.Set(totalInapUsingKey, sum);
			UserPreferences.instance.Save();
		}
		
		/// <summary>
		/// Returns 0 for an id that was never bought, so the first increment yields 1.
		/// </summary>
		private int GetInapUseCount(string inapID)
		{
			if (UserPreferences.instance.prefs.HasKey("inap_use-" + inapID))
				return UserPreferences.instance.prefs.Get<int>("inap_use-" + inapID);
			else
				return 0;
		}
		
		private int GetInapUseCount()
		{
			if (UserPreferences.instance.prefs.HasKey(totalInapUsingKey))
				return UserPreferences.instance.prefs.Get<int>(totalInapUsingKey);
			else
				return 0;
		}
    }
}
