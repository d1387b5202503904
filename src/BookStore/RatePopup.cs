/*
 * Drives a rating prompt that moves between several views, stores the user's answer in user
 * preferences and sends an analytics event at each step. Show resets the prompt to the first view
 * and counts how often it has appeared. Rate and ContactUs leave the popup through the base Hide.
 * The overridden Hide closes the popup with the close event of whichever view is current.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using I2.Loc;

namespace BookStore
{
    public class RatePopup : BasePopup
    {
        public RateView[] views;   
        RateView _currentRateView;

        /// <summary>
        /// Hides the previously shown view first, so only one view is visible at a time.
        /// </summary>
        public void SwitchView(RateView view)
        {
            if (_currentRateView != null)
            {
                _currentRateView.Hide();
            }
            view.Show();
            _currentRateView = view;
        }

        public void Rate()
        {
            SendEvent("rate_rateapp");
            RateManager.instance.rateBtn.Hide();
            RateManager.instance.GoToStore();
            base.Hide();
        }

        public void LikeApp(bool like)
        {
            UserPreferences.instance.likeApp = like;

            if (like)
            {
                SendEvent("rate_likeapp");
            }
            else
            {
                // A negative answer also hides the rate button, the same way Rate does.
                RateManager.instance.rateBtn.Hide();
                SendEvent("rate_dontlikeapp");
            }
        }

        public void ContactUs()
        {
            SendEvent("rate_writeletter");
            Mail.OpenContactUs();
            base.Hide();
        }

        public override void Hide()
        {
            // Relies on Show or SwitchView having set a current view, whose closeEvent is passed
            // to the base Hide.
            base.Hide(null, _currentRateView.closeEvent);
        }

        public void Show()
        {
            SwitchView(views[0]);
            base.Show();
            // The incremented count is sent as the times parameter, so the third display reports
            // times = 3.
            UserPreferences.instance.rateShowCount++;
            var parameters = new Hashtable();
            parameters.AddValue("times", UserPreferences.instance.rateShowCount);
            SendEvent("rate_show", parameters);
        }
    }
}
