using UnityEngine;
using TMPro;

namespace LandeTor
{
	/// <summary>
	/// Progress panel of the story button: pages complete towards the next story rank, the
	/// puzzles solved of all story puzzles, and the unlock offer while the full game is locked.
	/// </summary>
	public class StoryProgressStats : GenericProgressStats
	{
		[SerializeField] private TextMeshProUGUI _levelsText;
		[SerializeField] private GameObject _unlockButton;

		protected override void Start()
		{
			_rankPage = RankPage.Story;
			base.Start();
		}

		public override void SetValues()
		{
			_rankPage = RankPage.Story;
			base.SetValues();

			SaveLoadManager save = AbstractSingleton<SaveLoadManager>.Instance;

			if (_levelsText != null)
			{
				int total = save.GetTotal(new LevelListID(LevelType.Story));
				_levelsText.text = NumberFormat.Format(save.GetStoryLevelsComplete()) + "/" + NumberFormat.Format(total);
			}

			if (_unlockButton != null)
			{
				_unlockButton.SetActive(!save.IsFullGameUnlocked());
			}
		}
	}
}
