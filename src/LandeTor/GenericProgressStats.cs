using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace LandeTor
{
	/// <summary>
	/// The progress panel under a main menu mode: how far the player is towards the next rank of
	/// the panel's rank page, and the highest rank held there as a pressable sticker. Pressing the
	/// sticker reports the panel's index and rank page.
	/// </summary>
	public class GenericProgressStats : MonoBehaviour
	{
		public delegate void RankButtonEvent(int index, RankPage page);
		public event RankButtonEvent EventButtonPressed;

		[SerializeField] protected RankPage _rankPage;
		[SerializeField] protected int _index;
		[SerializeField] protected TextMeshProUGUI _progressText;
		[SerializeField] protected Image _progressFill;
		[SerializeField] protected RankDisplayButton _rankButton;

		public RankPage Page { get { return _rankPage; } }
		public int Value { get; protected set; }
		public int Target { get; protected set; }

		protected virtual void Start()
		{
			SetValues();
		}

		protected virtual void OnEnable()
		{
			if (_rankButton != null)
			{
				_rankButton.EventButtonPressed += HandleRankButtonPressed;
			}
		}

		protected virtual void OnDisable()
		{
			if (_rankButton != null)
			{
				_rankButton.EventButtonPressed -= HandleRankButtonPressed;
			}
		}

		/// <summary>
		/// Reads the current value and the next rank's target and shows them.
		/// </summary>
		public virtual void SetValues()
		{
			Value = GetCurrentValue();
			Target = GetNextTarget();

			ShowProgress(Value, Target);
			ShowRank(AbstractSingleton<SaveLoadManager>.Instance.GetHighestRankForPage(_rankPage));
		}

		public virtual void Refresh()
		{
			SetValues();
		}

		/// <summary>
		/// The panel's page was scrolled away from.
		/// </summary>
		public virtual void FocusLost()
		{
		}

		/// <summary>
		/// The value the page's ranks are counted in.
		/// </summary>
		protected virtual int GetCurrentValue()
		{
			SaveLoadManager save = AbstractSingleton<SaveLoadManager>.Instance;

			switch (_rankPage)
			{
				case RankPage.Story:
					return save.GetPagesComplete(LevelType.Story);
				case RankPage.Endless:
					return save.EndlessSaveData().GetHighestStreak();
				case RankPage.Daily:
					return save.GetLevelsComplete(LevelType.DailyChallenge);
				case RankPage.Explore:
					return save.GetLevelsComplete(LevelType.OnlineLatest);
			}
			return 0;
		}

		/// <summary>
		/// The target of the first rank on the page not yet held; the last rank's target once all
		/// are held, and 0 for a page without ranks. Daily, endless and explore ranks are granted at
		/// their RankConfig tiers.
		/// </summary>
		protected virtual int GetNextTarget()
		{
			RankListObject list = AbstractSingleton<SaveLoadManager>.Instance.GetRankList(_rankPage);
			if (list == null || list.RankEntries == null || list.RankEntries.Length == 0)
			{
				return 0;
			}

			int next = list.RankEntries.Length - 1;
			for (int i = 0; i < list.RankEntries.Length; i++)
			{
				if (!AbstractSingleton<SaveLoadManager>.Instance.GetHasRank(list.RankEntries[i]))
				{
					next = i;
					break;
				}
			}

			if (_rankPage == RankPage.Daily && next < RankConfig.DAILY_TIERS.Length)
			{
				return RankConfig.DAILY_TIERS[next];
			}
			if (_rankPage == RankPage.Endless && next < RankConfig.ENDLESS_TIERS.Length)
			{
				return RankConfig.ENDLESS_TIERS[next];
			}
			if (_rankPage == RankPage.Explore && next < RankConfig.EXPLORE_TIERS.Length)
			{
				return RankConfig.EXPLORE_TIERS[next];
			}
			return list.RankEntries[next].Target;
		}

		protected void ShowProgress(int value, int target)
		{
			if (_progressText != null)
			{
				_progressText.text = target > 0 ? NumberFormat.Format(value) + "/" + NumberFormat.Format(target) : NumberFormat.Format(value);
			}

			if (_progressFill != null)
			{
				_progressFill.fillAmount = target > 0 ? Mathf.Clamp01((float)value / target) : 0f;
			}
		}

		protected void ShowRank(RankEntry? rank)
		{
			if (_rankButton == null)
			{
				return;
			}

			if (rank.HasValue)
			{
				_rankButton.gameObject.SetActive(true);
				_rankButton.InitSticker(_index, rank.Value, _rankPage);
			}
			else
			{
				_rankButton.gameObject.SetActive(true);
				_rankButton.InitBlankSticker(true);
			}
		}

		private void HandleRankButtonPressed(int index, RankPage page, bool hasRank)
		{
			if (EventButtonPressed != null)
			{
				EventButtonPressed(_index, _rankPage);
			}
		}
	}
}
