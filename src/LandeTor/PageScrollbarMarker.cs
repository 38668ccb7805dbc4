/*
 * Acts as one page dot in the scrollbar, shown as a tinted sprite, an instantiated prefab, or a
 * rank sticker with an optional outline. After Init has cached its curves and the half-width to
 * scale against, one of the Setup methods picks the look, hiding the parts used by the other
 * looks, because pooled markers are reused across pages. Each frame, Update shrinks the marker and
 * fades it by its world x distance from centre. Button presses report the marker's one-based
 * PageNumber.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace LandeTor
{
    public class PageScrollbarMarker : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Init so that the pool in PageScrollbar can reposition the marker without a
        /// GetComponent call.
        /// </summary>
        public RectTransform RectTransform;

        public event ScrollMarkerEvent EventMarkerPressed;
        public delegate void ScrollMarkerEvent(int index);

        public int PageNumber { get; private set; }
        public bool PageComplete { get; private set; }
        public RankDisplayButton StorySticker { get; private set; }

        /// <summary>
        /// Equals the arrow offset that PageScrollbar computes, and serves as the distance at which
        /// t reaches 1.
        /// </summary>
        private float _extent;

        private RectTransform _transform;

        private AnimationCurve _scaleCurve;
        private AnimationCurve _fadeCurve;

        private Image _image;
        private CanvasGroup _canvasGroup;

        private GameObject _specialMarker;
        private GameObject _notificationPrefab;
        private MainMenuRectButton _button;
        private MenuScrollNotification _notification;

        private float _maxSize;
        private float _minSize;

        private bool _fadeColor;
        private GameObject _stickerGotOutline;

        private RankEntry _rank;
        private int _index;

        private const float DARKEST = 0.5f;
        private const float LIGHTEST = 0.7f;

        /// <summary>
        /// Scales world x before it is divided by _extent, so a world offset of _extent / 10
        /// already gives t = 1.
        /// </summary>
        private const float MAGIC_SHAME_T_FACTOR = 10;

        /// <summary>
        /// Called only once, when the marker is first created; reused markers keep these values
        /// unless UpdateCurve changes them.
        /// </summary>
        public void Init(AnimationCurve scaleCurve, AnimationCurve fadeCurve, float minSize, float maxSize, bool fade = true)
        {
            _scaleCurve = scaleCurve;
            _fadeCurve = fadeCurve;

            _minSize = minSize;
            _maxSize = maxSize;

            _fadeColor = fade;

            _transform = GetComponent<RectTransform>();
            RectTransform = _transform;

            _canvasGroup = gameObject.AddComponent<CanvasGroup>();
            _extent = AbstractScreen.SCREEN_WIDTH * 0.5f - PageScrollbar.BORDER_PADDING;
        }

        #region setups

        /// <summary>
        /// Uses this marker's Image and hides any sticker, special prefab or outline left over from
        /// an earlier use of the pooled object.
        /// </summary>
        public void SetupRegular(int pageNumber, Sprite sprite, Color color, bool addButton = false, GameObject notification = null)
        {
            PageNumber = pageNumber;

            if (_image == null)
            {
                _image = gameObject.AddComponent<Image>();
            }

            _image.sprite = sprite;
            _image.color = color;
            // The material is loaded from Resources on every call.
            _image.material = Resources.Load("Materials/SDFButtonSoft") as Material;
            _image.enabled = true;

            if (StorySticker != null)
            {
                StorySticker.gameObject.SetActive(false);
            }
            if (_specialMarker != null)
            {
                _specialMarker.SetActive(false);
            }
            if (_stickerGotOutline != null)
            {
                _stickerGotOutline.SetActive(false);
            }

            if (addButton)
            {
                AddButton();
            }
            if (notification != null)
            {
                AddNotification(notification, pageNumber);
            }
        }

        /// <summary>
        /// The prefab is instantiated only the first time; later calls reactivate that existing
        /// instance and disable the regular Image.
        /// </summary>
        public void SetupSpecial(int pageNumber, GameObject prefab, bool addButton = false, GameObject notification = null)
        {
            PageNumber = pageNumber;

            if (_specialMarker == null)
            {
                _specialMarker = Instantiate(prefab);
                _specialMarker.transform.SetParent(transform, false);
                _specialMarker.transform.localPosition = Vector3.zero;
            }

            if (_image != null)
            {
                _image.enabled = false;
            }

            _specialMarker.SetActive(true);

            if (StorySticker != null)
            {
                StorySticker.gameObject.SetActive(false);
            }

            if (_stickerGotOutline != null)
            {
                _stickerGotOutline.SetActive(false);
            }

            if (addButton)
            {
                AddButton();
            }
            if (notification != null)
            {
                AddNotification(notification, pageNumber);
            }
        }

        public void SetupRanks(int index, RankEntry rank, RankPage page)
        {
            SetupIcon(index, false, rank, false, 0.15f, page);
        }

        public void SetupStory(int index, bool complete, RankEntry rank, bool pickingUpSticker = false)
        {
            SetupIcon(index, complete, rank, pickingUpSticker, 0.2f, RankPage.Story);
        }

        /// <summary>
        /// Shows a rank sticker in place of the image. The sticker and outline objects are created
        /// once and then only toggled and rescaled on later calls.
        /// </summary>
        public void SetupIcon(int index, bool complete, RankEntry rank, bool pickingUpSticker = false, float iconScale = 0.2f, RankPage page = RankPage.Story)
        {
            _rank = rank;
            _index = index;
            PageComplete = complete;

            if (StorySticker == null)
            {
                var root = new GameObject("StorySticker");
                root.transform.SetParent(transform);
                root.transform.Reset();
                root.transform.localPosition = new Vector3(0, 0, -20);
                root.transform.localScale = new Vector3(iconScale, iconScale, 1);

                StorySticker = root.AddComponent<RankDisplayButton>();
            }

            if (_stickerGotOutline != null)
            {
                _stickerGotOutline.SetActive(complete);
            }
            else if(complete)
            {
                // The outline is created only once a page is complete; afterwards it is simply
                // shown or hidden to match complete.
                _stickerGotOutline = Instantiate(Resources.Load<GameObject>("PageMarkerOutline"));
                _stickerGotOutline.transform.SetParent(transform, false);
                _stickerGotOutline.transform.localPosition = Vector3.zero;

                transform.localScale = new Vector3(0.6f, 0.6f, 1);
            }

            if(_stickerGotOutline != null && StorySticker != null)
            {
                // A completed sticker shows small, at 0.55, with the sticker at 0.11. While being
                // picked up, or when not complete, it shows at 0.8, with the sticker at 0.16.
                var scaleMod = complete && !pickingUpSticker ? 0.55f : 0.8f;
                _stickerGotOutline.transform.localScale = new Vector3(scaleMod, scaleMod, scaleMod);

                StorySticker.transform.localScale = new Vector3(scaleMod * 0.2f, scaleMod * 0.2f, scaleMod * 0.2f);
            }

            _image.enabled = false;
            StorySticker.gameObject.SetActive(true);
            StorySticker.InitSticker(index, rank, page, false, !complete, false);
        }

        /// <summary>
        /// Replays the stored index and rank as complete with pickingUpSticker set, which selects
        /// the larger 0.8 sizing.
        /// </summary>
        public void GetStorySticker()
        {
            SetupStory(_index, true, _rank, true);
        }

        #endregion

        public void UpdateCurve(AnimationCurve scaleCurve, AnimationCurve fadeCurve, float minSize, float maxSize)
        {
            _scaleCurve = scaleCurve;
            _fadeCurve = fadeCurve;
            _minSize = minSize;
            _maxSize = maxSize;
        }

        public void Update()
        {
            // With _extent 350 and world x 17.5, t = 175 / 350 = 0.5. With a linear curve, sizes
            // 1.5 and 0.1 give a scale of 0.8.
            var t = Mathf.Clamp01(Mathf.Abs(transform.position.x * MAGIC_SHAME_T_FACTOR) / _extent);
            var scale = Mathf.Lerp(_maxSize, _minSize, _scaleCurve.Evaluate(t));
            _transform.localScale = new Vector3(scale, scale, 1);

            // Image markers blend their grey from 0.5 to 0.7 and lose alpha as the curve rises.
            // Markers without an Image fade through the CanvasGroup.
            if (_fadeColor)
            {
                var value = _fadeCurve.Evaluate(t);

                if (_image != null)
                {
                    var tint = Mathf.Lerp(DARKEST, LIGHTEST, value);
                    _image.color = new Color(tint, tint, tint, 1 - value);
                }
                else
                {
                    _canvasGroup.alpha = 1 - value;
                }
            }
        }

        public void HideNotification()
        {
            if (_notification != null)
            {
                _notification.Hide();
            }
        }

        /// <summary>
        /// Added at most once, so reusing a marker from the pool does not stack handlers.
        /// </summary>
        private void AddButton()
        {
            if (_button == null)
            {
                _button = gameObject.AddComponent<MainMenuRectButton>();
                _button.Init(0);

                _button.OnClick += HandleButtonPressed;
                _button.MagnifyRectBounds(new Vector2(2, 4));
            }
        }

        private void AddNotification(GameObject prefab, int index)
        {
            if (_notification == null)
            {
                var go = Instantiate(prefab);
                go.transform.SetParent(transform);
                // Pinned at a fixed offset from the marker's centre.
                go.transform.localPosition = new Vector3(8.76f, 4.49f, 0);
                go.transform.localScale = Vector3.one;

                _notification = go.GetComponent<MenuScrollNotification>();
            }

            // Moving the notification last among its siblings draws it over the sticker and
            // outline added after it.
            _notification.transform.SetAsLastSibling();
            // PageNumber is one-based, so the notification receives the zero-based page.
            _notification.Init(index - 1);
        }

        private void HandleButtonPressed(int index)
        {           
            if (EventMarkerPressed != null)
            {
                // The button's own index is ignored and the marker's one-based PageNumber is sent
                // instead.
                EventMarkerPressed.Invoke(PageNumber);
            }
        }
    }
}
