/*
 * On Awake, shows a half-scale rank sticker under this object for the save data's active page and
 * rank, or for OverridePage's highest rank when ShouldOverridePage is set. If no rank is found,
 * nothing is shown.
 */
using UnityEngine;

public class GotoStickersButton : MonoBehaviour
{

	public bool ShouldOverridePage;
	public RankPage OverridePage;
	
	void Awake ()
	{
		//grab currently showing sticker 
		RankPage currentPage = AbstractSingleton<SaveLoadManager>.Instance.GetActiveRankPage();
		RankEntry? rank = AbstractSingleton<SaveLoadManager>.Instance.GetActiveRank();
		if (ShouldOverridePage)
		{
			currentPage = OverridePage;
			rank = AbstractSingleton<SaveLoadManager>.Instance.GetHighestRankForPage(OverridePage);
		}

		if (rank != null)
		{
			GameObject display = new GameObject("Display");
			display.transform.SetParent(transform, false);
			display.transform.localScale = new Vector3(0.5f,0.5f,0.5f);
			RankDisplayButton displayButton = display.AddComponent<RankDisplayButton>();
			displayButton.InitSticker(0, (RankEntry) rank, currentPage, false, true, false);
		}
		
	}
	
}
