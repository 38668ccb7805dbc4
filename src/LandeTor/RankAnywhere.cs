using System.Collections;
using UnityEngine;

namespace LandeTor
{
	/// <summary>
	/// Presents a newly earned rank from any screen: the rank is marked as held, the music fades,
	/// and the rank sticker rises from the middle of the screen and flies on to the rank screen.
	/// </summary>
	public class RankAnywhere
	{
		private const float START_SCALE = 0.5f;
		private const float MUSIC_STOP_DELAY = 0.6f;

		public RankWinSticker Sticker { get; private set; }

		public void Appear(RankEntry rank, RankPage page)
		{
			SaveLoadManager save = AbstractSingleton<SaveLoadManager>.Instance;
			if (!save.GetHasRank(rank))
			{
				save.SetHasRank(rank);
			}

			AbstractSingleton<SoundProxy>.Instance.FadeAllMusic(0f, 1f);

			RankWinSticker prefab = Resources.Load<RankWinSticker>("UI/RankSticker");
			if (prefab == null)
			{
				return;
			}

			GameObject anchor = new GameObject("RankAnywhere");
			anchor.transform.position = Vector3.zero;
			anchor.transform.localScale = new Vector3(START_SCALE, START_SCALE, START_SCALE);

			Sticker = Object.Instantiate(prefab);
			Sticker.AnimateFrom(rank, page, anchor.transform);

			Object.Destroy(anchor);

			Sticker.StartCoroutine(StopMusicWhenShown());
		}

		private IEnumerator StopMusicWhenShown()
		{
			yield return new WaitForSeconds(MUSIC_STOP_DELAY);
			AbstractSingleton<SoundProxy>.Instance.StopMusicUntilRankGet();
		}
	}
}
