/*
 * Lays out one palette row of ColorSlot children, matches the slot count and width to the
 * palette's colors or textures, and raises a selection event when any slot is pressed, unless the
 * row is locked or UI input is blocked. SetPalette is the entry point: it stores the palette and
 * index, subscribes to slot presses, adds or drops slots to fit, then initialises each slot with
 * its size and platform height. An optional icon made by AddIcon slides between hidden and visible
 * X positions, mirrored on iPhone X. Destroying the object raises EventPaletteDeleted with the
 * stored index.
 */
using DG.Tweening;
using System.Linq;
using UnityEngine;

namespace LandeTor
{
	public class ExtraPalette : MonoBehaviour
	{
		public delegate void PaletteButtonEvent(ExtraPalette palette, int index);

		public event PaletteButtonEvent EventPaletteSelected;
		public event PaletteButtonEvent EventPaletteDeleted;

		public ColorSlot[] ColorSlots { get; private set; }

		/// <summary>
		/// Local X positions of the icon child; the iPhone X pair has the opposite sign.
		/// </summary>
		private const float RANK_ICON_POSITION_HIDDEN = -164.8f;
		private const float RANK_ICON_POSITION_VISIBLE = -13.79f;

		private const float IPHONE_X_RANK_ICON_POSITION_HIDDEN = 164.8f;
		private const float IPHONE_X_RANK_ICON_POSITION_VISIBLE = 13.79f;

		public Palette Palette;

		/// <summary>
		/// Passed with both events so listeners know which row fired; set by SetPaletteInfo.
		/// </summary>
		private int _index;

		/// <summary>
		/// Set by Lock and cleared by Unlock; it only blocks SelectPalette.
		/// </summary>
		private bool _locked;

		/// <summary>
		/// First child of the instantiated icon; every show and hide method does nothing while this
		/// is null.
		/// </summary>
		private Transform _icon;

		private GameObject _lockedIcon;

		/// <summary>
		/// Holds the most recent AddIcon instance; each call replaces the reference.
		/// </summary>
		private GameObject _rankHolder;

		public void AddIcon(GameObject icon, float endPos, bool rankIcon = false, int index = -1)
		{
			if (icon == null)
				return;

			_rankHolder = Instantiate(icon);

			var rt = _rankHolder.GetComponent<RectTransform>();
			rt.SetParent(transform);
			rt.Reset();

			// Offsets the holder by half its width from endPos, subtracting on iPhone X. With
			// endPos 100 and width 40 this gives x 120, or 80 on iPhone X.
			rt.localPosition = new Vector3(endPos + rt.sizeDelta.x * 0.5f * (LayoutHelper.IsIphoneX() ? -1f : 1f), 0f, 1f);

			_icon = rt.GetChild(0);
			// Starts at the hidden position so ShowIcon can slide it in.
			_icon.transform.localPosition = new Vector3(LayoutHelper.IsIphoneX() ? IPHONE_X_RANK_ICON_POSITION_HIDDEN : RANK_ICON_POSITION_HIDDEN, 0f, 0f);

			if (rankIcon)
			{
				// Expects index to be a valid entry in the Story rank list whenever rankIcon is
				// true.
				_icon.GetChild(0).GetComponent<MeshRenderer>().material.mainTexture = SaveLoadManager.Instance.GetRankList(RankPage.Story).RankEntries[index].Texture;
			}
		}

		public void Lock(GameObject icon = null)
		{
			_locked = true;

			if (icon == null)
				return;

			_lockedIcon = Instantiate(icon);

			_lockedIcon.transform.SetParent(transform);
			_lockedIcon.transform.Reset();

			// Sits over the third slot, so ColorSlots must already hold at least three slots.
			_lockedIcon.transform.position = ColorSlots[2].transform.position;

			if (LayoutHelper.IsIphoneX())
			{
				_lockedIcon.transform.localScale = new Vector3(0.86f, 0.86f, 1f);
			}
		}

		public void Unlock()
		{
			_locked = false;

			if (_lockedIcon != null)
			{
				Destroy(_lockedIcon);
			}
		}

		public void ShowIcon(float delay = 0f)
		{
			if (_icon == null)
				return;

			// Stops any running show or hide tween so two tweens do not drive X at once.
			_icon.DOKill();
			_icon.DOLocalMoveX(LayoutHelper.IsIphoneX() ? IPHONE_X_RANK_ICON_POSITION_VISIBLE : RANK_ICON_POSITION_VISIBLE, 0.3f).SetDelay(delay).SetEase(Ease.OutQuart);
		}

		public void SetIconVisible()
		{
			if (_icon == null)
				return;

			_icon.localPosition = new Vector3(LayoutHelper.IsIphoneX() ? IPHONE_X_RANK_ICON_POSITION_VISIBLE : RANK_ICON_POSITION_VISIBLE, _icon.localPosition.y, _icon.localPosition.z);
		}

		public void SetIconInvisible()
		{
			if (_icon == null)
				return;

			_icon.localPosition = new Vector3(LayoutHelper.IsIphoneX() ? IPHONE_X_RANK_ICON_POSITION_HIDDEN : RANK_ICON_POSITION_HIDDEN, _icon.localPosition.y, _icon.localPosition.z);
		}

		public void HideIcon(bool destroyAfter = false)
		{
			if (_icon == null)
				return;

			_icon.DOKill();
			_icon.DOLocalMoveX(LayoutHelper.IsIphoneX() ? IPHONE_X_RANK_ICON_POSITION_HIDDEN : RANK_ICON_POSITION_HIDDEN, 0.2f).SetEase(Ease.OutQuart).OnComplete(() =>
				{
					if (destroyAfter)
					{
						// Destroys the icon's parent, the whole instantiated holder, and only
						// after the slide finishes.
						Destroy(_icon.transform.parent.gameObject);
					}
				});
		}

		public void FindAndHideIcon()
		{
			foreach (Transform child in transform)
			{
				// Takes the first direct child whose name contains "Icon". If none match, _icon
				// keeps its earlier value and HideIcon may return at once.
				if (child.name.Contains("Icon"))
				{
					_icon = child.GetChild(0);
					break;
				}
			}

			HideIcon(true);
		}

		private void OnDestroy()
		{
			if (EventPaletteDeleted != null)
				EventPaletteDeleted(this, _index);
		}

		public void SetToFront()
		{
			for (int i = 0; i < ColorSlots.Length; i++)
			{
				ColorSlots[i].SetToFront();
			}
		}

		public void SetToMiddle()
		{
			for (int i = 0; i < ColorSlots.Length; i++)
			{
				ColorSlots[i].SetToMiddle();
			}
		}

		public void SetToBack()
		{
			for (int i = 0; i < ColorSlots.Length; i++)
			{
				ColorSlots[i].SetToBack();
			}
		}

		public void SelectPalette()
		{
			if (!InputManager.Instance.InputAllowed(InputType.UI) || _locked)
				return;

			if (EventPaletteSelected != null)
				EventPaletteSelected(this, _index);
		}

		/// <summary>
		/// The color index is ignored, so a press on any slot selects the whole palette.
		/// </summary>
		private void HandleColorPressed(int colorIndex)
		{
			SelectPalette();
		}

		public void SetPalette(string name, Palette palette, int index, bool overrideToDefaultHeight = false, bool active = false)
		{
			SetPaletteInfo(name, palette, index);

			// determine slot size
			ColorSlots = GetComponentsInChildren<ColorSlot>();

			// Adds clones when the palette has more entries than slots. The init loops below index
			// ColorSlots up to the palette's entry count.
			CheckSlotCount(palette);

			// Read after resizing, so it reflects the width shared out by SetSlotSizes.
			float slotWidth = ColorSlots[0].GetComponent<RectTransform>().sizeDelta.x;
			if (PuzzleLayout.Wide() && overrideToDefaultHeight)
			{
				// In a wide layout that overrides to the default height, the width comes from
				// ColorSelection rather than from the current slot.
				slotWidth = ColorSelection.GetSlotWidth(true, palette.UsesTexture ? palette.Textures.Length : palette.Colors.Length, LevelPlayMode.EditPainting);
			}

			// adjust layout size based on platform
			float height = PuzzleLayout.GetPlatformBasedUIPanelHeight(overrideToDefaultHeight, active);

			if (palette.UsesTexture)
			{
				int count = palette.Textures.Length;
				for (int i = 0; i < count; i++)
				{
					// Slots get 1-based numbers. The wide flag is passed only when the default
					// height is not forced.
					ColorSlots[i].InitTexture(palette.Textures[i], new Vector2(slotWidth, height), i + 1, i + 1, PuzzleLayout.Wide() && !overrideToDefaultHeight, active);
				}
			}
			else
			{
				int count = palette.Colors.Length;
				for (int i = 0; i < count; i++)
				{
					ColorSlots[i].InitColor(palette.Colors[i], new Vector2(slotWidth, height), i + 1, i + 1, PuzzleLayout.Wide() && !overrideToDefaultHeight);
				}
			}

			// update iPhone X settings
			if (LayoutHelper.IsIphoneX())
			{
				// reduce color picker height for iPhone X
				SetColliderHeight(active ? PuzzleLayout.IPHONE_X_PALETTE_HEIGHT : PuzzleLayout.IPHONE_X_EXTRA_PALETTE_HEIGHT);

				// update scaling for iPhoneX
				UpdateTextureScaling(active);
			}
		}

		public void SetColliderHeight(float height)
		{
			for (int i = 0; i < ColorSlots.Length; i++)
			{
				var boxCollider = ColorSlots[i].GetComponent<BoxCollider2D>();
				// Slots without a collider are skipped, and only the collider height changes.
				if (boxCollider != null)
				{
					boxCollider.size = new Vector2(boxCollider.size.x, height);
				}
			}
		}

		public void UpdateTextureScaling(bool active)
		{
			for (int i = 0; i < ColorSlots.Length; i++)
			{
				ColorSlots[i].UpdateTextureScaleY(active);
			}
		}

		private void CheckSlotCount(Palette palette)
		{
			var slots = ColorSlots.ToList();

			int count = palette.UsesTexture ? palette.Textures.Length : palette.Colors.Length;

			// adjust size if palettes don't fit 100%
			float fullWidth = CalculateFullWidth();

			// check if we need to adjust slot size
			bool needsResize = false;

			// fullWidth was summed before any slot was added or dropped, so SetSlotSizes spreads
			// the same total over the new count. For example, four slots of 50 give 200, and a
			// five-entry palette gets slots of 40.
			if (count > ColorSlots.Length)
			{
				while (slots.Count < count)
				{
					// Clones the first slot with its current size and parents the clone beside it.
					var colorSlot = Instantiate(ColorSlots[0].gameObject);
					colorSlot.transform.SetParent(ColorSlots[0].transform.parent);
					colorSlot.transform.Reset();
					slots.Add(colorSlot.GetComponent<ColorSlot>());
				}

				needsResize = true;
			}
			else if (count < ColorSlots.Length)
			{
				while (slots.Count > count)
				{
					slots.RemoveAt(slots.Count - 1);
				}

				needsResize = true;
			}

			if (needsResize)
			{
				// unregister events from old color slots
				UnregisterEvents();

				// Old handlers are removed first so the slots that are kept are not subscribed
				// twice when RegisterEvents runs.
				ColorSlots = slots.ToArray();

				SetSlotSizes(fullWidth);

				// register events on new color slots
				RegisterEvents();
			}
		}

		public void SetPaletteInfo(string name, Palette palette, int index)
		{
			Palette = palette;
			_index = index;

			RegisterEvents();
		}

		/// <summary>
		/// Reads ColorSlots again from the children before subscribing, so it replaces whatever
		/// array was set before.
		/// </summary>
		private void RegisterEvents()
		{
			// get children ColorSlot objects
			ColorSlots = GetComponentsInChildren<ColorSlot>();

			for (int i = 0; i < ColorSlots.Length; i++)
			{
				ColorSlots[i].EventButtonPressed += HandleColorPressed;
			}
		}

		private void UnregisterEvents()
		{
			for (int i = 0; i < ColorSlots.Length; i++)
			{
				ColorSlots[i].EventButtonPressed -= HandleColorPressed;
			}
		}

		private float CalculateFullWidth()
		{
			float originalWidth = 0f;

			for (int i = 0; i < ColorSlots.Length; i++)
			{
				originalWidth += ColorSlots[i].GetComponent<RectTransform>().sizeDelta.x;
			}

			return originalWidth;
		}

		private void SetSlotSizes(float originalWidth)
		{
			float slotWidth = originalWidth / ColorSlots.Length;

			for (int i = 0; i < ColorSlots.Length; i++)
			{
				var rt = ColorSlots[i].GetComponent<RectTransform>();

				rt.sizeDelta = new Vector2(slotWidth, rt.sizeDelta.y);
				// Places the slot centers edge to edge from the parent's origin. With width 40,
				// the centers fall at 20, 60, 100 and so on.
				rt.localPosition = new Vector3(slotWidth * (i + 1) - slotWidth / 2f, 0f, 0f);

				var boxCollider = ColorSlots[i].GetComponent<BoxCollider2D>();
				// Unlike SetColliderHeight, this expects every slot to have a BoxCollider2D.
				boxCollider.size = new Vector2(slotWidth, rt.sizeDelta.y);
			}
		}
	}
}
