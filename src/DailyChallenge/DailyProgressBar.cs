using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

namespace DailyChallenge
{
	/// <summary>
	/// The daily challenge screen's bar towards the next daily rank: daily puzzles perfected against
	/// the next rank's tier, and that rank's sticker. Ranks are earned at RankConfig.DAILY_TIERS.
	/// </summary>
	public class DailyProgressBar : MonoBehaviour
	{
		private const float FILL_TIME = 0.4f;

		[SerializeField] private Image _progressFill;
		[SerializeField] private TextMeshProUGUI _progressText;
		[SerializeField] private RankDisplayButton _rankButton;

		private void Start()
		{
			Refresh();
		}

		/// <summary>
		/// Shows the count and the next rank not yet held (the last rank once all are held).
		/// </summary>
		public void Refresh()
		{
			int count = CompletedCount();
			int next = NextRankIndex();
			RankEntry[] ranks = DailyRanks();

			if (ranks.Length > 0)
			{
				int shown = Mathf.Min(next, ranks.Length - 1);
				_rankButton.InitSticker(shown, ranks[shown], RankPage.Daily, false);
				_rankButton.SetHasRank(AbstractSingleton<SaveLoadManager>.Instance.GetHasRank(ranks[shown]));
			}
			else
			{
				_rankButton.InitBlankSticker();
			}

			ShowProgress(count, Target(next), false);
		}

		/// <summary>
		/// Call once a daily puzzle has newly been perfected. When the count reaches a tier whose rank
		/// is not held yet, the highest such rank is granted, the bar fills, and rankReached gets it
		/// once the fill is done; returns whether that happened.
		/// </summary>
		public bool CompletePuzzle(Action<RankEntry> rankReached)
		{
			SaveLoadManager save = AbstractSingleton<SaveLoadManager>.Instance;
			int count = CompletedCount();
			RankEntry[] ranks = DailyRanks();

			int reached = -1;
			for (int i = Mathf.Min(ranks.Length, RankConfig.DAILY_TIERS.Length) - 1; i >= 0; i--)
			{
				if (count >= RankConfig.DAILY_TIERS[i] && !save.GetHasRank(ranks[i]))
				{
					reached = i;
					break;
				}
			}

			if (reached < 0)
			{
				ShowProgress(count, Target(NextRankIndex()), true);
				return false;
			}

			RankEntry rank = ranks[reached];
			save.SetHasRank(rank);

			_rankButton.InitSticker(reached, rank, RankPage.Daily, false);
			_rankButton.SetHasRank(true);
			ShowProgress(count, RankConfig.DAILY_TIERS[reached], true, () =>
			{
				if (rankReached != null)
				{
					rankReached(rank);
				}
			});
			return true;
		}

		/// <summary>
		/// The sticker a newly earned rank flies out from.
		/// </summary>
		public Transform GetRankButton()
		{
			return _rankButton.transform;
		}

		private void ShowProgress(int count, int target, bool animate, TweenCallback onComplete = null)
		{
			float fill = target > 0 ? Mathf.Clamp01((float)count / target) : 1f;
			_progressText.text = target > 0 ? NumberFormat.Format(count) + "/" + NumberFormat.Format(target) : NumberFormat.Format(count);

			_progressFill.DOKill();
			if (animate)
			{
				Tweener tween = _progressFill.DOFillAmount(fill, FILL_TIME).SetEase(Ease.OutQuad);
				if (onComplete != null)
				{
					tween.OnComplete(onComplete);
				}
			}
			else
			{
				_progressFill.fillAmount = fill;
				if (onComplete != null)
				{
					onComplete();
				}
			}
		}

		private static int CompletedCount()
		{
			return AbstractSingleton<SaveLoadManager>.Instance.GetLevelsComplete(LevelType.DailyChallenge);
		}

		private static RankEntry[] DailyRanks()
		{
			RankListObject list = AbstractSingleton<SaveLoadManager>.Instance.GetRankList(RankPage.Daily);
			return list != null && list.RankEntries != null ? list.RankEntries : new RankEntry[0];
		}

		/// <summary>
		/// The first daily rank not held; the number of ranks when all are.
		/// </summary>
		private static int NextRankIndex()
		{
			RankEntry[] ranks = DailyRanks();
			for (int i = 0; i < ranks.Length; i++)
			{
				if (!AbstractSingleton<SaveLoadManager>.Instance.GetHasRank(ranks[i]))
				{
					return i;
				}
			}
			return ranks.Length;
		}

		private static int Target(int rankIndex)
		{
			int tiers = RankConfig.DAILY_TIERS.Length;
			return tiers == 0 ? 0 : RankConfig.DAILY_TIERS[Mathf.Min(rankIndex, tiers - 1)];
		}
	}
}
