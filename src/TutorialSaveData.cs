/*
 * Stores whether each tutorial section has been seen as a 1 or 0 integer in PlayerPrefs, under a
 * key chosen per section; a missing key or a stored 0 both count as unseen.
 */
using System;
using UnityEngine;

public class TutorialSaveData
{
	public void SetTutorialSectionSeen(TutorialSection section)
	{
		this.ToggleTutorialSectionSeen(section, true);
	}

	public void ResetTutorialSeen(TutorialSection section)
	{
		this.ToggleTutorialSectionSeen(section, false);
	}

	/// <summary>
	/// Goes through every TutorialSection value; Story is skipped by ToggleTutorialSectionSeen, so
	/// its stored value stays as it is.
	/// </summary>
	public void ResetAllTutorialSeen()
	{
		Array values = Enum.GetValues(typeof(TutorialSection));
		for (int i = 0; i < values.Length; i++)
		{
			TutorialSection section = (TutorialSection)values.GetValue(i);
			this.ToggleTutorialSectionSeen(section, false);
		}
	}

	public bool TutorialSectionSeen(TutorialSection section)
	{
		string tutorialSectionKey = this.GetTutorialSectionKey(section);
		return PlayerPrefs.HasKey(tutorialSectionKey) && PlayerPrefs.GetInt(tutorialSectionKey) > 0;
	}

	/// <summary>
	/// Story is never written, so setting or resetting it has no effect and its seen state is
	/// whatever its key already holds.
	/// </summary>
	private void ToggleTutorialSectionSeen(TutorialSection section, bool seen)
	{
		string tutorialSectionKey = this.GetTutorialSectionKey(section);
		if (section == TutorialSection.Story)
		{
			return;
		}
		PlayerPrefs.SetInt(tutorialSectionKey, seen ? 1 : 0);
	}

	private string GetTutorialSectionKey(TutorialSection section)
	{
		switch (section)
		{
		case TutorialSection.Story:
			return SaveKeys.STORY_TUTORIAL_SEEN_KEY;
		case TutorialSection.Story2:
			return SaveKeys.STORY_2_TUTORIAL_SEEN_KEY;
		case TutorialSection.Workshop:
			return SaveKeys.WORKSHOP_TUTORIAL_SEEN_KEY;
		case TutorialSection.Publish:
			return SaveKeys.PUBLISH_TUTORIAL_SEEN_KEY;
		case TutorialSection.Palette:
			return SaveKeys.PALETTE_TUTORIAL_SEEN_KEY;
		case TutorialSection.Favourite:
			return SaveKeys.FAV_TUTORIAL_SEEN_KEY;
		case TutorialSection.SpecialPalette:
			return SaveKeys.SPECIAL_PALETTE_SEEN_KEY;
		case TutorialSection.Username:
			return SaveKeys.USERNAME_CREATED_KEY;
		case TutorialSection.FollowPlayer:
			return SaveKeys.FOLLOW_TUTORIAL_KEY;
		case TutorialSection.NewMode:
			return SaveKeys.NEW_MODE_TUTORIAL_KEY;
		}
		return string.Empty;
	}
}
