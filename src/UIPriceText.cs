using System;
using UnityEngine.UI;

/// <summary>
/// Label over the book's purchase popup; the text is filled with the store's price each time it is
/// shown.
/// </summary>
public class UIPriceText : BaseUnityUIElement
{
    public Text text;

    public override void Show(float fadeInTime = 0.5f, Action onComplete = null)
    {
        text.text = BookStore.Billing.instance.GetPrice();
        base.Show(fadeInTime, onComplete);
    }
}
