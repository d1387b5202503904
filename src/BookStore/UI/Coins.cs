/*
 * Displays the coin balance as a counter that rolls toward the value in preferences. Coin-change
 * events only set a target, and Update closes the gap a little each frame. Subscribing on enable
 * and unsubscribing on disable keeps events from reaching an inactive counter.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BookStore.UI
{
    public class Coins : MonoBehaviour
    {
        public BookStore bookStore;
        public Text coinsText;
        public string coinImageText = "<color=#f78702>^</color> ";
        int currentCoins, targetCoins;

        /// <summary>
        /// Write-only property: it shows the value clamped to 0..99999, placed after the coin glyph
        /// markup.
        /// </summary>
        int CoinsCount
        {
            set
            {
                coinsText.text = coinImageText + Mathf.Clamp(value, 0, 99999);
            }
        }

        void OnEnable()
        {
            bookStore.preferences.onCoinsChange += OnCoinsChange;
            OnCoinsChange(bookStore.preferences.Coins);
        }

        void OnDisable()
        {
            bookStore.preferences.onCoinsChange -= OnCoinsChange;
        }

        void Start()
        {
            // Setting current and target to the same value shows the saved balance at once instead
            // of counting up from zero.
            targetCoins = currentCoins = bookStore.preferences.Coins;
            CoinsCount = currentCoins;
            OnCoinsChange(bookStore.preferences.Coins);
        }

        void OnCoinsChange(int coins)
        {
            targetCoins = coins;
        }

        void Update()
        {
            if (currentCoins != targetCoins)
            {
                // Moves a frame-rate-scaled share of the gap. With a gap of 100 and a deltaTime of
                // 0.02, the factor is 0.1 and the step is 10. A frame of 0.2 s or longer takes the
                // whole gap.
                float diff = (targetCoins - currentCoins) * Mathf.Clamp01(Time.deltaTime * 5.0f);
                // Each step is at least 1 so the counter always reaches the target, and at most
                // 1000 per frame; the direction comes from the gap, which a zero deltaTime keeps.
                currentCoins += Mathf.Clamp(Mathf.RoundToInt(Mathf.Abs(diff)), 1, 1000) * System.Math.Sign(targetCoins - currentCoins);
                CoinsCount = currentCoins;
            }
        }
    }
}
