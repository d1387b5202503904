/*
 * Shows or hides its own GameObject as one RatePopup view and holds the close event that the popup
 * passes on when it closes.
 */
using UnityEngine;

public class RateView : MonoBehaviour 
{
    public string closeEvent;

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
