/*
 * Shows a daily gift button that pays out a random number of coins. Availability is kept in Prefs
 * so that it survives restarts. UpdateVisibility repeats its check on an hourly tagged delay: the
 * local clock only decides whether to ask assetsManager for a timestamp, and that timestamp,
 * compared with the stored one, grants the gift. OnTap consumes the gift, saves a new baseline and
 * plays the reward animation before the object deactivates itself.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace BookStore.UI
{
    public class Present : MonoBehaviour
    {
        [NonSerialized]
        public BookStore bookStore;

        public CanvasGroup canvasGroup;
        public AnimatedRawImage cover;
        public GameObject particles;
        public string coinImageText = "<color=#ffb402>^</color> ";

        public CanvasGroup label;
        public Text labelText;
        public AudioClip presentSound;

        /// <summary>
        /// While true, the next UpdateVisibility call may run a full check; it starts true so the
        /// first check happens.
        /// </summary>
        protected bool updateRequired = true;
        protected bool available;
        protected Tween.Base coverTween;
        /// <summary>
        /// Fetched timestamp, in seconds, from the check that granted the gift. OnTap saves it as
        /// the base for the next gift.
        /// </summary>
        protected double lastTimestamp;

        void Start()
        {
            UpdateVisibility();

            // Start can only hide the object; showing it is left to the timestamp callback in
            // UpdateVisibility.
            if (!available)    
            {
                gameObject.SetActive(false);
            }
        }

        void OnEnable()
        {
            // bookStore is not serialized and may still be unset on the first enable, so the check
            // waits until it is assigned.
            if (bookStore != null)
            {
                if (updateRequired)
                {
                    UpdateVisibility();
                }

                if (!available)
                {
                    gameObject.SetActive(false);
                }
            }

            // Restarting the cover shimmer prevents two loops from writing shape 0. That shape
            // swings between -0.5 and 1.1 with easing.
            if (coverTween != null)
            {
                coverTween.Stop();
            }

            if (cover.shapes.Length > 0)
            {
                coverTween = Tween.Value(0.75f, 0f).From(-0.5f).To(1.1f)
                    .OnUpdate(f=>
                {
                    cover.shapes[0].value = f;
                    cover.SetVerticesDirty();
                }).Ease(Tween.Ease.easeInOutQuad).Target(this).Tags("shape")
                    .PingPong.Loop.Start();
            }
        }

        void OnDisable()
        {
            if (particles != null)
            {
                particles.SetActive(false);
            }
            if (coverTween != null)
            {
                coverTween.Stop();
            }
            coverTween = null;
        }

        protected void UpdateVisibility(Action<bool> onComplete = null)
        {
            available = Prefs.Get<bool>("present-available");

            // If the gift is already available, or a full check is not allowed yet, the method
            // only reports the current state.
            if (!updateRequired || available)
            {
                if ( (onComplete != null) )
                {
                    onComplete(available);
                }
                return;
            }

            updateRequired = false;

            available = false;

            gameObject.SetActive(false);

            // Stopping the earlier "update" delay keeps only one recheck pending. The delay of 1 ×
            // 60 × 60 is 3600 seconds.
            Tween.Stop(this, "update");
            Tween.Delay(1f * 60f * 60f, ()=>
            {
                updateRequired = true;
                UpdateVisibility();

            }).Target(this).Tags("update").Start();

            DateTime currentDateTime = DateTime.Now;
            DateTime savedDateTime = Prefs.Get<DateTime>("present-datetime");

            // The local clock is only a first filter; the gift itself is granted from the fetched
            // timestamp below.
            if ((currentDateTime - savedDateTime).TotalDays >= 1f)
            {
                bookStore.assetsManager.GetCurrentTimestamp(timestamp=>
                {
                    // On the first fetch, the current timestamp becomes the baseline. timestamp −
                    // lastTimestamp is then 0, so no gift appears until a day later.
                    if (!Prefs.HasKey("present-datetime"))
                    {
                        Prefs.Set("present-timestamp", timestamp);
                        Prefs.Set("present-datetime", DateTime.Now);
                        Prefs.Save(false);
                    }
                    lastTimestamp = Prefs.Get<double>("present-timestamp");

                    // Requires at least 86400 seconds between the stored and fetched timestamps;
                    // with a baseline of 1000, a fetched 87400 makes the gift available.
                    if ( (canvasGroup != null) && ((timestamp - lastTimestamp) >= (double)1 * 24 * 60 * 60) )
                    {
                        lastTimestamp = timestamp;
                        Prefs.Set("present-available", true);
                        Prefs.Save(false);

                        updateRequired = false;

                        available = true;
                        canvasGroup.alpha = 1f;
                        transform.localScale = Vector3.one;
                        gameObject.SetActive(true);
                        canvasGroup.interactable = true;

                        // Resets the cover's second shape to 0; OnTap later animates it from 0 to
                        // 1.
                        if (cover.shapes.Length > 1)
                        {
                            cover.shapes[1].value = 0f;
                        }
                    }

                    if ( (onComplete != null) )
                    {
                        onComplete( available );
                    }
                    
                }, ()=>
                {
                    // On a failed fetch the caller receives available, which is false here because
                    // it was cleared above.
                    if ( (onComplete != null) )
                    {
                        onComplete( available );
                    }
                });
            }
            else
            {
                if ( (onComplete != null) )
                {
                    onComplete( false );
                }
            }
        }

        public virtual void OnTap()
        {
            // This flag, together with turning off interactable, keeps a second tap from paying
            // out again during the animation.
            if (available)
            {
                updateRequired = true;

                available = false;
                // Saving lastTimestamp and the current date as the new baseline makes the next
                // gift wait a further 86400 seconds of fetched time.
                Prefs.Set("present-timestamp", lastTimestamp);
                Prefs.Set("present-datetime", DateTime.Now);
                Prefs.Set("present-available", false);
                Prefs.Save(false);

                canvasGroup.interactable = false;

                // The integer upper bound is exclusive, so the award is 25 to 250 coins.
                int coins = UnityEngine.Random.Range(25, 251);
                bookStore.preferences.Coins += coins;
                labelText.text = coinImageText + coins;

                // The label starts transparent, at half size and tilted 5 degrees. It then fades
                // in, turns to -10 degrees and scales to 0.8 before fading out.
                label.gameObject.SetActive(true);
                label.alpha = 0f;
                label.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
                label.transform.localEulerAngles = new Vector3(0f, 0f, 5f);

                this.PlaySound(presentSound, BookStore.instance.preferences.SoundFXVolume);

                Tween.Value(0.25f, 0.01f).OnUpdate(f=>
                {
                    label.alpha = f;
                }).Target(this).Start();

                Tween.Rotate(label, 1, 0.01f).ToZ(-10).Start();
                Tween.Scale(label, 1, 0.01f).To(0.8f, 0.8f).Start();

                Tween.Value(0.25f, 0.75f).From(1f).To(0f)
                    .OnUpdate(f=>
                    {
                        label.alpha = f;
                    }).Target(this).Start();

                if (cover.shapes.Length > 1)
                {
                    Tween.Value(0.1f, 0f).From(0f).To(1f).OnUpdate(f=>
                    {
                        cover.shapes[1].value = f;
                    }).Target(this).Ease(Tween.Ease.linear).Start();
                }
                Tween.Value(0.25f, 0.1f).From(canvasGroup.alpha).To(0f).OnUpdate(f=>
                {
                    canvasGroup.alpha = f;
                }).Target(this).OnComplete(()=>
                {
                }).Start();

                if (particles != null)
                {
                    Tween.Scale(this, 0.25f, 0.07f).To(1.5f, 1.5f).OnStart(()=>
                    {
                        particles.SetActive(true);
                    }).Start();
                }

                // Deactivating after 1.25 seconds also runs OnDisable, which turns the particles
                // off and stops the shimmer.
                Tween.Delay(1.25f, ()=>
                {
                    gameObject.SetActive(false);
                }).Target(this).Start();
            }
        }
    }
}
