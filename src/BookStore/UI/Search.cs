/*
 * Switches the search box between an active and a passive image. The active image shows while the
 * field is focused or holds text. Focus is polled every frame and compared with the last value
 * seen, so the images update when focus is gained or lost.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BookStore.UI
{
    public class Search : MonoBehaviour
    {
        public InputField searchField;
        public Image activeImage;
        public Image passiveImage;

        bool searchFieldFocus;

        void OnEnable()
        {
            searchFieldFocus = searchField.isFocused;
            OnFocusChanged(searchFieldFocus);
        }

        public void OnValueChanged()
        {
            // Keeps the query in upper case as it is typed.
            searchField.text = searchField.text.ToUpper();
        }

        public void OnFocusChanged(bool focused)
        {
            var active = focused || !string.IsNullOrEmpty(searchField.text);
            activeImage.gameObject.SetActive(active);
            passiveImage.gameObject.SetActive(!active);
        }

        void Update()
        {
            if (searchField.isFocused != searchFieldFocus)
            {
                searchFieldFocus = searchField.isFocused;
                OnFocusChanged(searchFieldFocus);
            }
        }
    }
}
