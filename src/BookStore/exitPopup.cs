/*
 * Popup whose Quit action closes the application.
 */
using UnityEngine;

namespace BookStore {
	public class ExitPopup : BasePopup {

		public void Quit()
		{
			Application.Quit();
		}
	}
}
