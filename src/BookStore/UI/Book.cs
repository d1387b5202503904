/*
 * Presents one store book as a tile. Book fills in the title, loads the cover image
 * asynchronously, and keeps the new/updated label and download controls current. Cover, which Book
 * attaches to its cover image in Awake, turns a click into OpenBook. A press on the cover also
 * starts a one-second real-time delay, which release, pointer exit or disabling cancels.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BookStore.Structure;
using I2.Loc;

namespace BookStore.UI
{
    public class Cover : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerClickHandler
    {
        const float LONG_TAP_DURATION = 1.0f;

        public Book book;

        Tween.Base tween;

        public void OnPointerDown(PointerEventData eventData)
        {
            tween = Tween.Delay(LONG_TAP_DURATION, LongTap).RealTime.Start();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Release and exit reuse OnDisable to stop the pending long-tap delay.
            OnDisable();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            OnDisable();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            book.OpenBook();
        }

        void OnDisable()
        {
            if (tween != null)
            {
                tween.Stop();
                tween = null;
            }
        }

        void LongTap()
        {
            
        }
    }

    public class Book : MonoBehaviour
    {
        public Structure.Book bookData;
        public RawImage coverImage;
        public Text titleText;
        public GameObject downloadProgressBar;
        public RectTransform downloadProgress;
        public Image labelBar;
        public Text labelText;

        public GameObject lockGo;
        public GameObject downloadGo;
        public GameObject deleteGo;
        public GameObject demoGo;
        public GameObject updatedGo;

        /// <summary>
        /// Not serialized, so whoever creates the tile must assign bookStore before Start runs.
        /// </summary>
        [System.NonSerialized]
        public BookStore bookStore;
        [System.NonSerialized]
        public int listingOrder;

        protected Texture2D cover;
        protected bool destroyed;

        void Awake()
        {
            coverImage.gameObject.AddComponent<Cover>().book = this;
        }

        protected virtual void Start()
        {
            // Without bookData, the tile keeps its prefab content and skips all loading.
            if (bookData == null)
            {
                return;
            }
            titleText.text = bookData.title;

            bookStore.assetsManager.Load("/covers/" + bookData.key + bookStore.retinaSuffix + ".jpg", bookData.version, texture=>
            {
                // The load finishes later, so the destroyed flag keeps the callback away from a
                // tile that is gone. The title text stays visible until a cover arrives.
                if ( (!destroyed) && (texture != null) )
                {
                    coverImage.texture = texture;
                    titleText.gameObject.SetActive(false);
                }
            }, false);

            UpdateLabel();
        }

        protected virtual void OnDestroy()
        {
            destroyed = true;
            if (cover != null)
            {
                Destroy(cover);
            }
            cover = null;
        }

        public void OpenBook()
        {
            UserPreferences.instance.metricEvents.BookClick(bookData);
            // Clearing the new flag and refreshing the label removes the badge immediately.
            if (bookData.IsNew)
            {
                bookData.IsNew = false;
                UpdateLabel();
            }
        }

        public void DeleteBook()
        {
            bookStore.assetsManager.DeleteBook(bookData);
            UpdateDownloadProgress(false, 0f);
        }

        public void UpdateDownloadProgress(bool visible, float progress)
        {
            downloadProgressBar.SetActive(visible);
            // Sets the fill's right anchor to progress. With the left anchor at 0, a progress of
            // 0.4 fills 40% of the parent.
            downloadProgress.anchorMax = new Vector2(progress, 1f);
            if (downloadGo != null)
            {
                // The download button is only toggled for owned or free books; for any other book
                // it keeps its current state.
                if (bookData.IsPurchased || bookData.isFree)
                {
                    downloadGo.SetActive(!bookStore.assetsManager.IsBookDownloaded(bookData));
                }
            }
            UpdateLabel();
        }

        public virtual void UpdateLabel()
        {
            // New takes precedence over Updated, and a book that is neither hides the label bar.
            if (bookData.IsNew)
            {
                labelBar.gameObject.SetActive(true);
                labelBar.color = new Color32(38, 181, 23, 255);
                labelText.text = LocalizationManager.GetTermTranslation("new").ToUpper();
            }
            else if (bookData.IsUpdated)
            {
                labelBar.gameObject.SetActive(true);
                labelBar.color = new Color32(12, 178, 255, 255);
                labelText.text = LocalizationManager.GetTermTranslation("updated").ToUpper();
            }
            else
            {
                labelBar.gameObject.SetActive(false);
            }
        }
    }
}
