using BookStore;
using UnityEngine;

/// <summary>
/// Holds the overlay UI pieces the book editor messages and the store reach through instance.
/// </summary>
public class UIController : MonoBehaviour
{
    public static UIController instance;

    public UIUserID uiUserID;
    public ParentsGatePopup parentalGatePopup;
    public BaseUnityUIElement priceText;
    public BaseUnityUIElement rateBtn;
    public LoadingScreenDino loadingScreenDino;

    void Awake()
    {
        instance = this;
    }
}
