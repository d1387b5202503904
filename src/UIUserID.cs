using UnityEngine.UI;

/// <summary>
/// Panel showing the user's id; the text is refreshed each time the panel is shown or enabled.
/// </summary>
public class UIUserID : BaseUnityUIElement
{
    public Text text;

    void OnEnable()
    {
        if (text != null)
        {
            text.text = BookStore.UserPreferences.instance.UserID;
        }
    }
}
