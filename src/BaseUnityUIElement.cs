/*
 * Fades a CanvasGroup in and out with tagged tweens. A fade-in first enables the GameObject and
 * any Button on it, and a fade-out first disables the Button. Each fade stops the previous one and
 * starts from the current alpha, so reversing mid-fade continues smoothly.
 */
using System;
using UnityEngine;

public class BaseUnityUIElement : MonoBehaviour
{
    public CanvasGroup canvasGroup;

    void Start()
    {
        // Every scene change fades the element out over the default half second.
        ScenesManager.onStartSceneChange += Hide;
    }

    public void Hide()
    {
        Hide(0.5f);
    }

    public virtual void Show(float fadeInTime = 0.5f, Action onComplete = null)
    {
        FadeIn(fadeInTime, onComplete);
    }

    public virtual void Hide(float fadeOutTime = 0.5f, Action onComplete = null)
    {
        FadeOut(fadeOutTime, onComplete);
    }

    void FadeOut(float time = 0.5f, Action onComplete = null)
    {
        SetActiveRaycast(false);

        // Both fades carry the tag "fade", so this stops whichever fade is running.
        Tween.Stop(this, "fade");

        Tween.Value(time, 0.0f)
            .From(canvasGroup.alpha)
            .To(0.0f)
            .OnUpdate((f) =>
            {
                canvasGroup.alpha = f;
            })
            .OnComplete(() =>
            {
                // Deactivation waits until alpha reaches zero, so the fade-out stays visible.
                this.gameObject.SetActive(false);

                if (onComplete != null)
                    onComplete();
            })
            .Target(this)
            .Tags("fade")
            .Start();
    }

    void FadeIn(float time = 0.5f, Action onComplete = null)
    {
        // The object is activated before fading so the fade-in is visible from its first frame.
        gameObject.SetActive(true);
        SetActiveRaycast(true);
        Tween.Stop(this, "fade");

        Tween.Value(time, 0.0f)
            .From(canvasGroup.alpha)
            .To(1.0f)
            .OnUpdate((f) =>
            {
                canvasGroup.alpha = f;
            })
            .OnComplete(() =>
            {
                if (onComplete != null)
                    onComplete();
            })
            .Target(this)
            .Tags("fade")
            .Start();
    }

    void SetActiveRaycast(bool value)
    {
        UnityEngine.UI.Button button = this.GetComponent<UnityEngine.UI.Button>();
        if (button != null)
            button.interactable = value;
    }
}
