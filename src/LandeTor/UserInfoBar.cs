/*
 * Shows one user's name, perfects count, favourites count and rank sticker in a bar that fades in
 * and out, and reports presses of its button along with the bound user. Data arrives in one of two
 * ways. PullUserInfo hands the text fields to a UserHelper, with SetUserInfo as the callback.
 * SetInfoFromCache fills the bar straight from a cached user. Any change to the score texts raises
 * a flag that Update turns into a coroutine, which waits for the end of the frame and then places
 * the heart and perfect icons against the left edge of the rendered text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using KamiLayout;
using TMPro;
using UnityEngine.UI;


namespace LandeTor
{
    public class UserInfoBar : MonoBehaviour
    {
        [SerializeField] private Text _userNameText;
        [SerializeField] private TextMeshProUGUI _perfectsText;
        [SerializeField] private TextMeshProUGUI _favouritesText;
        [SerializeField] private RankDisplayButton _userRankSticker;
        [SerializeField] private ColliderButton _button;
        [SerializeField] private Transform _heartIcon;
        [SerializeField] private Transform _perfectIcon;

        private Action<OnlineUserCache> _buttonCallback;
        private OnlineUserCache _user;
        private UserHelper _userHelper;
        private Transform _rankParent;
        private CanvasGroup _canvasGroup;
        /// <summary>
        /// Set whenever the score texts change, and consumed by Update on a following frame.
        /// </summary>
        private bool _waitingToUpdateLayout;
        /// <summary>
        /// Makes Init run once, whether it is first reached from Awake or from SetInfoFromCache.
        /// </summary>
        private bool _initialised;

        void Awake()
        {
            Init();
        }

        void Init()
        {
            if (_initialised)
            {
                return;
            }
            _initialised = true;

            // Cached so that HighlightRank punch-scales the sticker's parent rather than the
            // sticker itself.
            _rankParent = _userRankSticker.transform.parent;
            _canvasGroup = GetComponent<CanvasGroup>();
            GetUserHelper();
        }

        void Update()
        {
            // Unable to find a call back after the text is rendered, so worked around this:
            if (_waitingToUpdateLayout)
            {
                // Cleared before the coroutine starts, so each change queues only one layout pass.
                _waitingToUpdateLayout = false;
                StartCoroutine(WaitToLayoutScores());
            }
        }

        /// <summary>
        /// Adds a UserHelper to this GameObject on first use and caches it, so later calls return
        /// the same component.
        /// </summary>
        UserHelper GetUserHelper()
        {
            if (_userHelper == null)
            {
                _userHelper = gameObject.AddComponent<UserHelper>();
            }
            return _userHelper;
        }

        public OnlineUserCache GetUser()
        {
            GetUserHelper();
            if (_userHelper != null)
            {
                return _userHelper.GetValidUser();
            }
            return null;
        }

        public void Clear()
        {
            _user = null;

            SetBlankInfo();

            FadeOut();
        }

        public void FadeIn()
        {
            Fade(1f);
        }

        public void FadeOut()
        {
            Fade(0f);
        }

        void Fade(float value)
        {
            // Kills any running tween on the group first, so an earlier fade stops driving alpha
            // against the new one. Each fade lasts 0.2 seconds.
            _canvasGroup.DOKill();

            _canvasGroup.DOFade(value, 0.2f).SetEase(Ease.InOutQuad);
        }

        public void SetBlankInfo()
        {
            // Placeholder state while data downloads: a localised downloading label, "?" for both
            // counts and a hidden rank sticker.
            FadeIn();
            _userNameText.text = I2.Loc.ScriptLocalization.Get("_DOWNLOADING");
            _favouritesText.text = "?";
            _perfectsText.text = "?";

            _userRankSticker.gameObject.SetActive(false);
            _waitingToUpdateLayout = true;
        }

		public void PullUserInfo(string userGuid, Action<OnlineUserCache> buttonPressedCallback = null)
		{
            GetUserHelper();
            // _user comes from OnlineManager's cache straight away, while the visible fields are
            // passed by ref to UserHelper together with SetUserInfo as the fill callback.
            _user = SingletonPrefab<OnlineManager>.Instance.GetOnlineUser(userGuid, false);
            _userHelper.PopulateUserInfo(userGuid, ref _userNameText, ref _favouritesText, 
                                         ref _perfectsText, ref _userRankSticker, SetUserInfo);

			// A null callback keeps whatever was assigned before, so a bar set up through
			// AssignButtonCallback keeps that callback across later PullUserInfo calls.
			if (buttonPressedCallback != null){ 
				_buttonCallback = buttonPressedCallback;
			}
		}

		public void AssignButtonCallback(Action<OnlineUserCache> buttonCallback){
			_buttonCallback = buttonCallback;
		}

		/// <summary>
		/// Adds to the bound user's NumStars and shows the new total; does nothing when no user is
		/// bound.
		/// </summary>
		public void AddFavourites(int favourites){
			if (_user != null){
				_user.NumStars += favourites;
				UpdateFavourites(_user.NumStars);
			}
		}

        public void UpdateFavourites(int favourites)
        {
            _favouritesText.text = NumberFormat.Format(favourites);
        }

        public void UpdatePerfects(int perfects)
        {
            _perfectsText.text = NumberFormat.Format(perfects);
        }

        public void SetInfoFromCache(OnlineUserCache user)
        {
            Init();
            _user = user;
            if (user != null)
            {
                SetUserInfo(user.GetName(), NumberFormat.Format(user.PublicPerfects), 
                            NumberFormat.Format(user.NumStars), user.Rank);
            }
        }

        public void SetUsername(string username, bool fade=true)
        {
            if (fade)
            {
                FadeIn();
            }
            // Longer names are cut to MainConfig.MAX_USERNAME_LENGTH characters and "..." is
            // appended; with a limit of 10, a 14-character name shows its first 10 characters plus
            // "...".
            if (username.Length > MainConfig.MAX_USERNAME_LENGTH)
            {
                username = username.Substring(0, MainConfig.MAX_USERNAME_LENGTH) + "...";
            }
            _userNameText.text = username;
        }

        public void SetUserInfo(string username, string perfects, string favourites, RankEntry? rank)
        {
            FadeIn();
            // fade is false because FadeIn was already started just above.
            SetUsername(username, false);
            _perfectsText.text = perfects;
            _favouritesText.text = favourites;

            _userRankSticker.gameObject.SetActive(true);

            // A null rank shows a blank sticker. Otherwise the rank page is looked up from the
            // entry through SaveLoadManager and passed to InitSticker with it.
            if (rank == null)
            {
                _userRankSticker.InitBlankSticker();
            }
            else if (rank != null)
            {
                RankEntry rankEntry = (RankEntry)rank;
                RankPage rankPage = SaveLoadManager.Instance.GetRankType(rankEntry);
                _userRankSticker.InitSticker(0, rankEntry, rankPage);
            }
            else
            {
                _userRankSticker.InitBlankSticker();
            }

            _waitingToUpdateLayout = true;
        }

        public bool RankMatches(RankEntry rankEntry)
        {
            if (_userRankSticker == null)
            {
                return false;
            }
            // Compares only the ID of the rank the sticker currently holds with the given entry's
            // ID.
            return _userRankSticker.Rank.ID == rankEntry.ID;
        }

        public void UpdateRankSticker(RankEntry? rankEntry)
        {
            _userRankSticker.gameObject.SetActive(true);
            // Unlike SetUserInfo, this uses the active rank page rather than one looked up from
            // the entry.
            _userRankSticker.InitSticker(0, (RankEntry)rankEntry, 
                                         SaveLoadManager.Instance.GetActiveRankPage());
        }

        public void HighlightRank()
        {
            if (_rankParent == null)
            {
                return;
            }

            float punchSize = 0.3f;

            _rankParent.transform.DOKill();
            // Scale is reset to one before punching, so a repeated highlight starts from the
            // resting size rather than from a mid-punch scale.
            _rankParent.transform.localScale = Vector3.one;
            _rankParent.transform.DOPunchScale(new Vector3(punchSize, punchSize, punchSize), 
                                               0.32f, 1, 0.14f);
        }

        private void HandleButtonPressed()
        {
            // Presses are ignored until both a callback and a user are set, for example while the
            // bar is blank after Clear.
            if (_buttonCallback != null && _user != null)
            {
				_buttonCallback(_user);
            }
        }

        IEnumerator WaitToLayoutScores()
        {
            // Waiting until the end of the frame gives TextMeshPro time to build textInfo for the
            // new strings before their bounds are read.
            yield return new WaitForEndOfFrame();
            LayoutScores();
        }

        void LayoutScores()
        {
            // Lays out from right to left. The heart sits one spacing to the left of the
            // favourites text's left edge, the perfects text 170 units left of the heart, and the
            // perfect icon one spacing left of the perfects text. A favourites edge at 200 puts
            // the heart at 161.419 and the perfects text at -8.581.
            float spacing = -38.581f;
            float bounds;
            // When the favourites text has no lines yet, nothing is moved.
            if (GetLocalLeftBounds(_favouritesText, out bounds))
            {
                _heartIcon.localPosition = new Vector3(bounds + spacing, 
                                                       _heartIcon.localPosition.y,
                                                       _heartIcon.localPosition.z);
                _perfectsText.transform.localPosition = new Vector3(_heartIcon.localPosition.x - 170f, 
                                                                    _perfectsText.transform.localPosition.y,
                                                                    _perfectsText.transform.localPosition.z);
                float perfectsBounds;
                if (GetLocalLeftBounds(_perfectsText, out perfectsBounds))
                {
                    _perfectIcon.localPosition = new Vector3(perfectsBounds + spacing, 
                                                             _perfectIcon.localPosition.y,
                                                             _perfectIcon.localPosition.z);
                }
            }
        }

        /// <summary>
        /// Takes the bottom-left corner of the first character on the last line and converts it
        /// from the text's space to world space and then to this bar's local space, returning its
        /// x. When there are no lines it gives -1 and returns false.
        /// </summary>
        bool GetLocalLeftBounds(TextMeshProUGUI text, out float bounds)
        {
            if (text.textInfo.lineCount <= 0)
            {
                bounds = -1f;
                return false;
            }
            var info = text.textInfo.lineInfo[text.textInfo.lineCount-1];
            var vert = text.textInfo.characterInfo[info.firstCharacterIndex].bottomLeft;

            var globalPos = text.transform.TransformPoint(vert);
            var localPos = transform.InverseTransformPoint(globalPos);
            bounds = localPos.x;

            return true;
        }

        void OnEnable()
        {
            // Subscribing on enable and unsubscribing on disable means an inactive bar gets no
            // presses and leaves no handler attached to the button.
            _button.EventButtonPressed += HandleButtonPressed;
        }

        void OnDisable()
        {
            _button.EventButtonPressed -= HandleButtonPressed;
        }
    }
}
