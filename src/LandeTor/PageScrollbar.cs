/*
 * Draws a horizontal page indicator with an optional arrow button at each end and a row of page
 * markers under a "Markers" child. The row slides so that the current page's marker sits at the
 * origin. LayoutScrollbar must run first, because it creates MarkerParent and the marker
 * dictionary, and Update does nothing while MarkerParent is null. SetPage jumps to a page and
 * MoveToPage tweens to it. Update keeps live markers only for pages near the one under the origin,
 * taking them from a pool and returning them there. Arrow presses and marker presses are passed on
 * as EventArrowPressed and EventMarkerPressed.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;

namespace LandeTor
{
    public class PageScrollbar : MonoBehaviour
    {
        /// <summary>
        /// Raised with true for the left arrow and false for the right arrow.
        /// </summary>
        public delegate void ScrollEvent(bool left);
        /// <summary>
        /// Receives a zero-based page index, converted in HandleMarkerPressed from the marker's
        /// one-based PageNumber.
        /// </summary>
        public delegate void ScrollMoveEvent(int page);

        public event ScrollEvent EventArrowPressed;
        public event ScrollMoveEvent EventMarkerPressed;

        [Header("Parameters")]
        [SerializeField] private Sprite _defaultSprite;

        /// <summary>
        /// Both curves are handed to each newly created marker in Init and shape its size and fade
        /// against its distance from centre.
        /// </summary>
        [SerializeField] private AnimationCurve _markerScaleCurve;
        [SerializeField] private AnimationCurve _markerFadeCurve;

        /// <summary>
        /// The three arrays below are indexed by zero-based page number. A missing entry falls back
        /// to _circle and _spriteColor, and a prefab entry takes precedence over both.
        /// </summary>
        [Header("Unique Markers")]
        [SerializeField] private Color[] _colours;
        [SerializeField] private Sprite[] _sprites;
        [SerializeField] private GameObject[] _prefabs;
        [SerializeField] private GameObject _notificationPrefab;

        [Header("References")]
        [SerializeField] private Sprite _arrow;
        [SerializeField] private Sprite _circle;
        [SerializeField] private TMP_FontAsset _letterFont;

        private List<PageScrollbarMarker> _markers;
        /// <summary>
        /// Holds only pages inside the window that Update keeps alive, so a lookup miss does not
        /// mean the page is out of range.
        /// </summary>
        private Dictionary<int, PageScrollbarMarker> _markersByPageN;

        private GameObject _leftArrow;
        private GameObject _rightArrow;

        private ColliderButton _leftButton;
        private ColliderButton _rightButton;

        private CanvasGroup _canvasGroup;
        private CanvasGroup _leftCanvas;
        private CanvasGroup _rightCanvas;

        private ScrollbarType _type;

        public Transform MarkerParent { get; private set; }
        public float Gap { get; private set; }

        /// <summary>
        /// Public because PageScrollbarMarker subtracts the same padding to get the half-width it
        /// scales against.
        /// </summary>
        public const float BORDER_PADDING    = 150f;
        private const float MIN_MARKER_PADDING   = 130f;
        private const float SCROLL_SPEED         = .4f;
        private const float SCROLL_LETTER_SIZE   = 45f;

        private int _currentPage;
        private int _totalPages;

        private bool _forceScrollUpdate;
        /// <summary>
        /// Starts at -1 so the first Update after layout always builds the initial markers.
        /// </summary>
        private int _previousScrolledToPage = -1;

        private bool _fadeMarkers;
        private bool _addButtons;
        private bool _addNotifications;
        
        [SerializeField] private Color _spriteColor = HexToColor.ToColor("B5B5B5FF");

        [SerializeField] private float _maxSize = 1.5f;
        [SerializeField] private float _minSize = 0.1f;

        private bool _visible = true;

        /// <summary>
        /// Deactivated markers waiting for reuse. It is created lazily on the first return, so it
        /// can be null.
        /// </summary>
        private Stack<PageScrollbarMarker> _markerPool;

        #region setup

        private void Awake()
        {
            // ToggleVisibility only changes this group's alpha; the arrow colliders stay in place,
            // which is why the press handlers check _visible themselves.
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        /// <summary>
        /// Stores the configuration and builds the arrows (except for MainMenu), then derives Gap
        /// and creates a fresh marker parent. Markers themselves are created later by Update.
        /// </summary>
        public void LayoutScrollbar(int totalPages, ScrollbarType type, bool fade = true, bool addButtons = false, bool addNotifications = false)
        {
            _totalPages = totalPages;
            _type = type;

            _fadeMarkers = fade;
            _addButtons = addButtons;
            _addNotifications = addNotifications;

            // Arrows sit BORDER_PADDING inside each half-screen edge; for a screen width of 1000
            // this is 500 - 150 = 350.
            var arrowPos = AbstractScreen.SCREEN_WIDTH * 0.5f - BORDER_PADDING;

            if (type != ScrollbarType.MainMenu)
            {
                LayoutArrows(arrowPos);
            }
            
            // Gap divides the half-width into a whole number of slots at least MIN_MARKER_PADDING
            // wide: 350 / 130 floors to 2, so Gap = 350 / 2 = 175.
            var markerWidth = Mathf.FloorToInt(arrowPos / MIN_MARKER_PADDING);
            Gap = arrowPos / markerWidth;
            markerWidth--;

            _markers = new List<PageScrollbarMarker>();
            _markersByPageN = new Dictionary<int, PageScrollbarMarker>();

            MarkerParent = new GameObject("Markers").transform;
            MarkerParent.SetParent(transform);
            MarkerParent.localPosition = Vector3.zero;
            MarkerParent.localScale = Vector3.one;
        }

        public void SetPage(int page)
        {
            _currentPage = page;
            // Markers are placed at Gap * page inside the parent, so shifting the parent by the
            // negative of that brings the chosen page's marker to the origin.
            MarkerParent.localPosition = new Vector3(-(Gap * page), MarkerParent.localPosition.y, MarkerParent.localPosition.z);
            
            // The left arrow fades out on the first page and the right arrow on the last, and both
            // fade out when there are no pages.
            _leftCanvas.DOFade(page == 0 || _totalPages == 0 ? 0 : 1, .1f);
            _rightCanvas.DOFade(page == _totalPages - 1 || _totalPages == 0 ? 0 : 1, .1f);

            if (_markersByPageN != null)
            {
                PageScrollbarMarker pageMarker;
                // Arriving on a page dismisses that marker's notification, if the marker is
                // currently live.
                if (_markersByPageN.TryGetValue(page, out pageMarker))
                {
                    if (pageMarker != null)
                    {
                        pageMarker.HideNotification();
                    }
                }
            }
        }

        public void MoveToPage(int page)
        {
            _currentPage = page;
            // Killing the running tween first keeps rapid calls from stacking moves; the last
            // target wins.
            MarkerParent.DOKill();
            MarkerParent.DOLocalMoveX(-(Gap * page), SCROLL_SPEED).SetEase(Ease.OutCubic);
        }

        #endregion
        #region loop
        private void Update()
        {
            if (MarkerParent == null)
            {
                return;
            }

            // Inverts the offset set by SetPage; with Gap 175 and x = -400 this gives floor(2.28)
            // = 2.
            var topmostPage = Mathf.FloorToInt(-MarkerParent.localPosition.x / Gap);
            // Markers are created and removed only when the centred page changes or a rebuild has
            // been forced, not on every frame.
            if (_forceScrollUpdate || topmostPage != _previousScrolledToPage)
            {
                _previousScrolledToPage = topmostPage;
                _forceScrollUpdate = false;

                var numberOfPagesToActivate = 5;

                List<int> toDelete = null;

                foreach (var kvp in _markersByPageN)
                {
                    // Drops markers more than five pages from centre on either side, and any
                    // marker for a page past the current total.
                    if (kvp.Key < topmostPage - numberOfPagesToActivate || kvp.Key > topmostPage + numberOfPagesToActivate || kvp.Key > _totalPages - 1)
                    {
                        if (toDelete == null)
                        {
                            toDelete = new List<int>();
                        }

                        toDelete.Add(kvp.Key);
                    }
                }

                // Deletions are collected first because the dictionary cannot be changed while it
                // is being enumerated.
                if (toDelete != null)
                {
                    for (int i = 0; i < toDelete.Count; i++)
                    {
                        RemoveMarkerAtPageNum(toDelete[i]);
                    }
                }

                // Ensures markers exist for pages from five before centre up to four after it,
                // skipping indices outside 0 to _totalPages - 1.
                for (var i = topmostPage - numberOfPagesToActivate; i < topmostPage + numberOfPagesToActivate; i++)
                {
                    if (i < 0 || i > _totalPages - 1)
                    {
                        continue;
                    }

                    var thisMarker = _markersByPageN.ContainsKey(i) ? _markersByPageN[i] : AddMarkerAtPageNumber(i);

                    // Applies scale and fade at once so a new or reused marker does not show stale
                    // values before Unity's own Update call on it.
                    thisMarker.Update();
                }
            }
        }
        #endregion
        #region interface

        /// <summary>
        /// If the removed page was the one shown, the view steps back one page with a tween, and
        /// the marker for the vanished last page is pooled.
        /// </summary>
        public void DecrementPages()
        {
            _totalPages--;

            if (_currentPage == _totalPages)
            {
                _currentPage--;
                MoveToPage(_currentPage);
            }

            RemoveMarkerAtPageNum(_totalPages);
        }

        public void SetPageCount(int pageCount)
        {
            if (_totalPages == pageCount)
            {
                return;
            }

            // The arrow fades are recomputed against the new count; clearing
            // _previousScrolledToPage and forcing a rebuild makes the next Update add or drop
            // markers to match.
            _totalPages = pageCount;
            
            _leftCanvas.DOFade(_currentPage == 0 ? 0 : 1, .1f);
            _rightCanvas.DOFade(_currentPage == _totalPages - 1 ? 0 : 1, .1f);

            _previousScrolledToPage = -1;
            _forceScrollUpdate = true;
        }

        public void ToggleVisibility(bool visible)
        {
            _visible = visible;
            
            _canvasGroup.alpha = visible ? 1 : 0;
        }

        /// <summary>
        /// Returns Vector3.zero for any page without a live marker, which includes pages outside
        /// the window Update keeps.
        /// </summary>
        public Vector3 GetPositionOfMarker(int index)
        {
            if (!_markersByPageN.ContainsKey(index))
            {
                return Vector3.zero;
            }

            return _markersByPageN[index].transform.position;
        }

        private void ToggleGameObject(GameObject gameObject, bool active)
        {
            gameObject.SetActive(active);
        }

        #endregion   
        #region scroller

        /// <summary>
        /// A pooled marker is reparented, reset to the requested position, rotation and size, and
        /// reactivated. It keeps the curves and components from its first Init, and the Setup
        /// methods later switch those components on or off.
        /// </summary>
        private PageScrollbarMarker GetScrollMarker(float width = 100, float xPos = 0, float zRotation = 0, Transform parent = null)
        {
            if (_markerPool != null && _markerPool.Count > 0)
            {
                var poolItem = _markerPool.Pop();
                poolItem.gameObject.SetActive(true);
                var poolT = poolItem.RectTransform;
                poolT.SetParent(parent == null ? transform : parent);
                poolT.localScale = Vector3.one;
                poolT.localPosition = new Vector3(xPos, 0, 0);
                poolT.localEulerAngles = new Vector3(0, 0, zRotation);
                poolT.sizeDelta = new Vector2(width, width);

                // Every handed-out marker is tracked in _markers until it is returned to the pool.
                _markers.Add(poolItem);

                return poolItem;
            }

            // Only a marker built fresh receives Init and its own CanvasGroup.
            var inner = CreateNodeRectT(width, xPos, zRotation, parent);
            var innerIndicator = inner.gameObject.AddComponent<PageScrollbarMarker>();

            innerIndicator.Init(_markerScaleCurve, _markerFadeCurve, _minSize, _maxSize, _fadeMarkers);

            _markers.Add(innerIndicator);

            return innerIndicator;
        }

        /// <summary>
        /// Deactivates the marker rather than destroying it, so GetScrollMarker can reuse it later
        /// in last-in, first-out order.
        /// </summary>
        private void _ReturnRemovedMarkerToPool(PageScrollbarMarker marker)
        {
            _markers.Remove(marker);
            marker.gameObject.SetActive(false);

            if (_markerPool == null)
            {
                _markerPool = new Stack<PageScrollbarMarker>();
            }

            _markerPool.Push(marker);
        }

        /// <summary>
        /// Builds a bare square RectTransform of side width, positioned along local x and rotated
        /// about z, under the given parent or this object.
        /// </summary>
        private RectTransform CreateNodeRectT(float width = 100, float xPos = 0, float zRotation = 0, Transform parent = null)
        {
            var go = new GameObject("ScrollBit");
            var rt = go.AddComponent<RectTransform>();
            rt.SetParent(parent == null ? transform : parent);
            rt.localScale = Vector3.one;
            rt.localPosition = new Vector3(xPos, 0, 0);
            rt.localEulerAngles = new Vector3(0, 0, zRotation);            
            rt.sizeDelta = new Vector2(width, width);
            return rt;
        }       

        /// <summary>
        /// Ignored while the scrollbar is hidden, because the colliders stay active at zero alpha.
        /// </summary>
        private void HandleLeftButtonPressed()
        {
            if (!_visible)
            {
                return;
            }

            if (EventArrowPressed != null)
            {
                EventArrowPressed.Invoke(true);
            }
        }

        private void HandleRightButtonPressed()
        {
            if (!_visible)
            {
                return;
            }

            if (EventArrowPressed != null)
            {
                EventArrowPressed.Invoke(false);
            }
        }

        #endregion   
        #region layout

        private void LayoutArrows(float arrowPos)
        {
            // Both arrows use the same sprite; the opposite z rotations of 90 and -90 make them
            // face opposite ways.
            _leftArrow = CreateNodeRectT(50, -arrowPos, 90).gameObject;
            _rightArrow = CreateNodeRectT(50, arrowPos, -90).gameObject;

            var leftImage = _leftArrow.gameObject.AddComponent<Image>();
            leftImage.sprite = _arrow;
            leftImage.color = _spriteColor;

            var rightImage = _rightArrow.gameObject.AddComponent<Image>();
            rightImage.sprite = _arrow;
            rightImage.color = _spriteColor;

            _leftArrow.layer = LayerMask.NameToLayer("UI");
            _rightArrow.layer = LayerMask.NameToLayer("UI");

            _leftArrow.tag = "ScrollBlock";
            _rightArrow.tag = "ScrollBlock";

            _leftButton = _leftArrow.AddComponent<ColliderButton>();
            _rightButton = _rightArrow.AddComponent<ColliderButton>();

            _leftCanvas = _leftArrow.AddComponent<CanvasGroup>();
            _rightCanvas = _rightArrow.AddComponent<CanvasGroup>();

            var leftCollider = _leftArrow.AddComponent<BoxCollider2D>();
            var rightCollider = _rightArrow.AddComponent<BoxCollider2D>();

            // The 200 by 240 collider, raised by 40, gives a press area much larger than the
            // 50-unit image.
            leftCollider.size = new Vector3(200, 240);
            rightCollider.size = new Vector3(200, 240);

            leftCollider.offset = new Vector3(0, 40);
            rightCollider.offset = new Vector3(0, 40);

            _leftButton.EventButtonPressed += HandleLeftButtonPressed;
            _rightButton.EventButtonPressed += HandleRightButtonPressed;
        }

        /// <summary>
        /// Arrow buttons exist only when LayoutArrows ran, hence the null checks.
        /// </summary>
        private void OnDestroy()
        {
            if (_leftButton != null)
            {
                _leftButton.EventButtonPressed -= HandleLeftButtonPressed;
            }
            if (_rightButton != null)
            {
                _rightButton.EventButtonPressed -= HandleRightButtonPressed;
            }
        }

        private PageScrollbarMarker AddMarkerAtPageNumber(int pageNumber)
        {
            // Markers are 20 units square and sit at Gap * pageNumber inside MarkerParent,
            // matching the offsets used by SetPage and Update.
            var marker = GetScrollMarker(20, Gap * pageNumber, 0, MarkerParent);
            // A pooled marker may still hold the subscription from its previous use, so it is
            // removed before it can be added again below.
            marker.EventMarkerPressed -= HandleMarkerPressed;

            var sprite = _circle;
            if(_sprites != null && _sprites.Length > pageNumber && _sprites[pageNumber] != null)
            {
                sprite = _sprites[pageNumber];
            }
            var colour = _spriteColor;
            if(_colours != null && _colours.Length > pageNumber)
            {
                colour = _colours[pageNumber];
            }

            if(_prefabs != null && _prefabs.Length > pageNumber && _prefabs[pageNumber] != null)
            {
                // Markers carry a one-based page number, so page 0 is set up as 1.
                marker.SetupSpecial(pageNumber + 1, _prefabs[pageNumber], _addButtons, _addNotifications ? _notificationPrefab : null);
            }
            else
            {
                marker.SetupRegular(pageNumber + 1, sprite, colour, _addButtons, _addNotifications ? _notificationPrefab : null);
            }
            
            if(_addButtons)
            {
                marker.EventMarkerPressed += HandleMarkerPressed;
            }

            // Stories and Ranks markers take a rank icon from the save data when it reports one
            // for the page; any other type keeps the regular or special look.
            if (_type == ScrollbarType.Stories)
            {
                RankEntry ranks;
                if(AbstractSingleton<SaveLoadManager>.Instance.GetRankForStoryPage(pageNumber + 1, out ranks))
                {
                    marker.SetupStory(pageNumber - 1, AbstractSingleton<SaveLoadManager>.Instance.GetHasRank(ranks), ranks);
                }                
            }
            else if(_type == ScrollbarType.Ranks)
            {
                var ranks = AbstractSingleton<SaveLoadManager>.Instance.GetHighestRankForPage((RankPage)pageNumber);
                if(ranks != null)
                {
                    marker.SetupRanks(pageNumber, ranks.Value, (RankPage)pageNumber);
                }
            }

            // If the page already had a different live marker, that one is pooled before being
            // replaced, so the dictionary keeps one marker per page.
            if (_markersByPageN.ContainsKey(pageNumber))
            {
                if (_markersByPageN[pageNumber] != null)
                {
                    _ReturnRemovedMarkerToPool(_markersByPageN[pageNumber]);
                }

                _markersByPageN[pageNumber] = marker;
            }
            else
            {
                _markersByPageN.Add(pageNumber, marker);
            }

            return marker;
        }

        private void HandleMarkerPressed(int index)
        {
            if (EventMarkerPressed != null)
            {
                // Converts the marker's one-based PageNumber back to the zero-based index that
                // listeners of this event receive.
                EventMarkerPressed.Invoke(index - 1);
            }
        }

        private void RemoveMarkerAtPageNum(int pageNumber)
        {
            // A page without an entry is ignored, so removing an absent or out-of-range page is
            // harmless.
            if (_markersByPageN.ContainsKey(pageNumber))
            {
                var marker = _markersByPageN[pageNumber];
                if (marker != null)
                {
                    _ReturnRemovedMarkerToPool(marker);
                }
                
                _markersByPageN.Remove(pageNumber);
            }
        }

        /// <summary>
        /// Creates a marker when none is live. One made outside the kept window is pooled on the
        /// next rebuild that Update runs.
        /// </summary>
        public PageScrollbarMarker GetMarkerForPage(int pageNumber)
        {
            if (_markersByPageN.ContainsKey(pageNumber))
            {
                var marker = _markersByPageN[pageNumber];
                if (marker != null)
                {
                    return marker;
                }
            }

            return AddMarkerAtPageNumber(pageNumber);
        }

        #endregion
    }
}
