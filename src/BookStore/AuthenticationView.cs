/*
 * Holds the fields of a sign-in or sign-up form, resets them each time the view is enabled, and
 * shows error text. Every reference may be null, so one component can serve forms that lack some
 * of the fields.
 */
using BookStore.Misc;

using UnityEngine;
using UnityEngine.UI;

namespace BookStore {
	public class AuthenticationView : MonoBehaviour {

		public InputField email;
		public InputField password;
		public InputField userName;
		public Toggle sendNotification;

		public Text errorText;
		public Text infoText;

		private void OnEnable()
		{
			if(email != null)
				email.text = string.Empty;

			if(password != null)
				password.text = string.Empty;

			if(userName != null)
				userName.text = string.Empty;

			if(errorText != null)
				errorText.text = string.Empty;

			if(sendNotification != null)
				sendNotification.isOn = true;
		}

		public void ShowError(string error)
		{
			if (errorText != null)
				errorText.text = error;
		}
	}
}
