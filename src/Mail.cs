/*
 * Opens the platform mail client with a prefilled support message. Its subject is the localised
 * app name, and its body lists the user ID, app name, app version and operating-system info, one
 * per line.
 */
using UnityEngine;

using I2.Loc;

public class Mail : MonoBehaviour {
	public static void OpenContactUs()
	{
		MailMessage message = new MailMessage();
		message.SetEmail("support@storybooks.example");

		string nameOfApp = LocalizationManager.GetTermTranslation("translate_of_name");
		message.SetSubject(nameOfApp);

		string body = LocalizationManager.GetTermTranslation("user_id") +
					  ": " +
					  BookStore.UserPreferences.instance.UserID +
					  "\n" +
					  LocalizationManager.GetTermTranslation("name_of_app") +
					  ": " +
					  nameOfApp +
					  "\n" +
					  LocalizationManager.GetTermTranslation("version_of_app") +
					  ": " +
					  Application.version +
					  " (" +
					  BookStore.UserPreferences.instance.OperationSystemInfo +
					  ")" +
					  "\n";

		message.SetBody(body);

		Application.OpenURL(message.GetMailRequest());
	}
}
