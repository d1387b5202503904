/*
 * Describes one in-app product from the catalogue: its own id, its App Store and Google Play ids,
 * its type, and purchase flags kept in Preferences under keys built from the id.
 */
using System;
using System.Collections;
using UnityEngine;

namespace BookStore.Structure
{
    [Serializable]
    public class InAppPurchase
    {
        public string id;
        public string iosId;
        public string googleplayId;
        public string localizedPriceString;
        public decimal localizedPrice;
        public string type;

        /// <summary>
        /// id is the catalogue key and the store ids come from the platforms sub-table; the price
        /// fields are not set here.
        /// </summary>
        public InAppPurchase(string key, Hashtable data)
        {
            this.id = key;
            var platforms = data["platforms"] as Hashtable;
            this.iosId = platforms.Get<string>("appstore");
			this.googleplayId = platforms.Get<string>("googleplay");
            this.type = data.Get<string>("type");
        }

        public override string ToString()
        {
            return "id:" + id + "\niosID:" + iosId + "\ngoogleplayId:" + googleplayId + "\ntype:" + type + "\nlocalizedPrice:" + localizedPrice + "\nlocalizedPriceString:" + localizedPriceString;
        }

        public bool IsPurchased
        {
            get {
                // Consumables and subscriptions always report false, whatever is stored; only
                // other types read the flag.
                if(type == "consumable" || type == "subscription")
                    return false;
                return Preferences.instance.prefs.Get<bool>("is-purchased-purchasable-" + id, false);
            }
            set {
                // Writes only when the stored value differs.
                if (Preferences.instance.prefs.Get<bool>("is-purchased-purchasable-" + id, false) != value) {
                    Preferences.instance.prefs.Set("is-purchased-purchasable-" + id, value);
                }
            }
        }

        public bool IsChecked {
            get {
                if(type == "consumable" || type == "subscription")
                    return false;
                return Preferences.instance.prefs.Get<bool>("is-checked-purchasable-" + id, false);
            }
            set {
                if (Preferences.instance.prefs.Get<bool>("is-checked-purchasable-" + id, false) != value) {
                    Preferences.instance.prefs.Set("is-checked-purchasable-" + id, value);
                }
            }
        }
    }
}
