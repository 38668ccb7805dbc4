/*
 * Flies a newly earned rank sticker from a source transform, through a full-screen popup, onto its
 * button on the rank screen. AnimateFrom sets the materials, shows the rank popup and starts a
 * timed coroutine that requests the rank screen. Landing waits for two flags: the popup's close
 * callback, and Update seeing a RankScreen while MenuManager is not transitioning. CheckLandNow
 * then starts the landing a single time, guarded by _stateLanding, and DoAnimateTo shrinks the
 * sticker onto the button and destroys it.
 */
using System;
using System.Collections;
using DG.Tweening;
using LandeTor;
using UnityEngine;

public class RankWinSticker : MonoBehaviour
{
	[SerializeField]
	private MeshRenderer _meshRender;

	[SerializeField]
	private Animator _animator;

	private AllRendering allRendering;

	private bool _stateAnimationDone;

	private bool _statePopupDone;

	/// <summary>
	/// Latches true on the first check that passes both flags, so the landing runs once whether
	/// Update or the coroutine triggers it.
	/// </summary>
	private bool _stateLanding;

	private RankEntry _rank;

	private PageScrollbarMarker _marker;

	public void AnimateFrom(RankEntry rank, RankPage page, Transform fromTransform, PageScrollbarMarker marker = null)
	{
		_rank = rank;
		_stateAnimationDone = false;
		_statePopupDone = false;
		_marker = marker;
		GameObject allRenderingObject = GameObject.FindGameObjectWithTag("AllRendering");
		if (allRenderingObject != null)
		{
			allRendering = allRenderingObject.GetComponent<AllRendering>();
		}

		float scale = fromTransform.TransformVector(new Vector3(1f, 0f, 0f)).magnitude;
		scale = fromTransform.lossyScale.x;
		base.transform.position = fromTransform.position;
		base.transform.rotation = Quaternion.AngleAxis(0f, Vector3.back);
		base.transform.localScale = new Vector3(scale, scale, scale);
		// Keeps the sticker alive if a scene loads before it lands. DoAnimateTo destroys it at the
		// end.
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
		SetMaterials(rank, page);
		SObject popupData = new SObject();
		popupData.Add("RankEntry", rank);
		popupData.Add("RankSticker", this);
		// OnPopupClose sets _statePopupDone, the second condition CheckLandNow waits for.
		popupData.AddAction("Callback", OnPopupClose);
		OverlayInfo overlay = new OverlayInfo("KamiPopupRankGet", popupData);
		PopupSettings settings = new PopupSettings(PopupAnim.VerticalMoveFade);
		SingletonPrefab<OverlayManager>.Instance.ShowMaxPriorityPopup(overlay, settings);
		StartCoroutine(DoAnimateFrom(page));
	}

	private void SetMaterials(RankEntry rank, RankPage page)
	{
		RankListObject rankList = AbstractSingleton<SaveLoadManager>.Instance.GetRankList(page);
		// With colour remapping, fresh copies of the front and back curl materials are tinted with
		// the list's colour map. Otherwise the renderer keeps its current materials. In both cases
		// indices 0 and 1 receive the rank texture, so the renderer needs at least two materials.
		if (rankList.RemapColor)
		{
			Material material = new Material(Resources.Load<Material>("Materials/Sticker_BlendCurlFrontRGB"));
			Material material2 = new Material(Resources.Load<Material>("Materials/Sticker_BlendCurlBackRGB"));
			RankHelper.SetColour(material, rankList.ColorMap);
			RankHelper.SetColour(material2, rankList.ColorMap);
			_meshRender.materials = new Material[2]
			{
				material,
				material2
			};
		}
		_meshRender.materials[0].mainTexture = rank.Texture;
		_meshRender.materials[1].mainTexture = rank.Texture;
	}

	private IEnumerator DoAnimateFrom(RankPage startPage)
	{
		// The whole sequence, including the screen request, runs only when AnimateFrom found an
		// AllRendering object.
		if (allRendering != null)
		{
			allRendering.FadeTo(0.6f, 1f, 0f);
			AbstractSingleton<SoundProxy>.Instance.PlaySFX("RankSticker_1", 1f, 0.5f, false, false);
			yield return new WaitForSeconds(0.6f);
			if (_marker != null)
			{
				_marker.GetStorySticker();
			}
			_animator.SetTrigger("DoGrow");
			yield return new WaitForSeconds(0.45f);
			// Grows toward the world origin at unit scale. The screen request below starts 0.45 s
			// into this tween.
			base.transform.DOMove(Vector3.zero, 1.4f).SetEase(Ease.InOutSine);
			base.transform.DOScale(Vector3.one, 1.5f).SetEase(Ease.InOutSine);
			yield return new WaitForSeconds(0.45f);
			SObject screenData = new SObject();
			screenData.Add("StartPage", startPage);
			screenData.Add("NewRankPage", startPage);
			AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(RankScreen), TransitionType.SlideFromTop, screenData, null, OnScreenLoaded, 2f);
			// Runs the landing check once more after 15 s. If Update already landed the sticker,
			// _stateLanding makes this a no-op.
			yield return new WaitForSeconds(15f);
			CheckLandNow();
		}
	}

	private void OnScreenLoaded(AbstractScreen screen)
	{
		RankScreen rankScreen = screen.GetComponent<RankScreen>();
		if (!(rankScreen == null))
		{
			RankDisplayButton rankButton = rankScreen.GetRankButtonFor(_rank);
			if (rankButton != null)
			{
				// The button is marked without the rank until DoAnimateTo sets it back to true
				// after the flight.
				rankButton.SetHasRank(false);
				rankScreen.SetSelectedRank(rankButton);
			}
		}
	}

	private void OnPopupClose()
	{
		_statePopupDone = true;
	}

	private void Update()
	{
		if (!_stateAnimationDone)
		{
			bool rankScreenExists = UnityEngine.Object.FindObjectOfType<RankScreen>() != null;
			bool transitioning = AbstractSingleton<MenuManager>.Instance.Transitioning();
			_stateAnimationDone = rankScreenExists && !transitioning;
		}
		CheckLandNow();
	}

	private void CheckLandNow()
	{
		if (_stateAnimationDone && _statePopupDone && !_stateLanding)
		{
			_stateLanding = true;
			RankScreen rankScreen = UnityEngine.Object.FindObjectOfType<RankScreen>();
			if (rankScreen == null)
			{
				SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay(true, "KamiPopupRankGet");
				return;
			}
			RankDisplayButton rankButton = rankScreen.GetRankButtonFor(_rank);
			if (rankButton == null)
			{
				SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay(true, "KamiPopupRankGet");
				return;
			}
			rankButton.SetHasRank(false);
			rankScreen.FadeInDelayHighlight();
			rankScreen.SetSelectedRank(rankButton);
			// Only StoryFinish ranks reveal unlocks on the rank screen.
			if (AbstractSingleton<SaveLoadManager>.Instance.GetRankType(_rank) == RankPage.StoryFinish)
			{
				rankScreen.ShowUnlocks();
			}
			AnimateTo(rankButton);
		}
	}

	private void AnimateTo(RankDisplayButton button)
	{
		StartCoroutine(DoAnimateTo(button));
	}

	private IEnumerator DoAnimateTo(RankDisplayButton button)
	{
		if (allRendering != null)
		{
			allRendering.FadeTo(0f, 1f);
		}
		button.SetHasRank(false);
		_animator.SetTrigger("DoShrink");
		float scale = button.GetGlobalScale();
		Vector3 toPos = button.transform.position;
		// Z is zeroed, so the sticker stays at the depth it flew at, matching the Vector3.zero
		// target used earlier.
		toPos.z = 0f;
		base.transform.DOMove(toPos, 1.2f).SetEase(Ease.InOutSine);
		base.transform.DOScale(scale, 1.2f).SetEase(Ease.InOutSine);
		// This wait outlasts the 1.2 s tweens, so the button gets its rank back only after the
		// sticker arrives.
		yield return new WaitForSeconds(1.5833334f);
		button.SetHasRank(true);
		// The popup is dismissed and the sticker destroyed only after the button shows the rank
		// again.
		SingletonPrefab<OverlayManager>.Instance.DismissKamiPopupRankGet();
		UnityEngine.Object.Destroy(base.gameObject);
		AbstractSingleton<SoundProxy>.Instance.PlaySFXOnce("DevelopingPuzzle_LiftSticker_1g");
	}
}
