using System;
using UnityEngine.UI;

/// <summary>
/// Panel showing the user's id; the text is refreshed each time the panel is shown.
/// </summary>
public class UIUserID : BaseUnityUIElement
{
    public Text text;

    public override void Show(float fadeOutTime = 0.5f, Action onComplete = null)
    {
        if (text != null)
        {
            text.text = BookStore.UserPreferences.instance.UserID;
        }
        base.Show(fadeOutTime, onComplete);
    }
}
