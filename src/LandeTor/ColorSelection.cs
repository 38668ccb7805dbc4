using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace LandeTor
{
	/// <summary>
	/// The palette bar of the level screen: one slot per colour of the puzzle's palette, the
	/// selected colour, and the bar's animations in and out. The slots are held by an ExtraPalette
	/// row, which in the builder is also the current row of the palette chooser (LastParent).
	/// </summary>
	public class ColorSelection : MonoBehaviour
	{
		public delegate void ColorSelectionEvent(int colorIndex);

		public event ColorSelectionEvent EventColorSelected;

		/// <summary>
		/// Width the builder's tool buttons take from the bar.
		/// </summary>
		private const float EDIT_TOOLS_WIDTH = 270f;
		private const float HIDDEN_OFFSET = -400f;
		private const float SLOT_STAGGER = 0.08f;

		[SerializeField] private Transform _slotsParent;

		private ExtraPalette _row;
		private readonly List<ColorSlot> _slots = new List<ColorSlot>();
		private LevelPlayMode _playMode;

		private bool _inputsBlocked;
		private bool _showSelectionCorner;
		private int _selectedColor = 1;
		private float _shownY;
		private bool _shownYKnown;

		/// <summary>
		/// The row last built for a builder palette, for the palette chooser to take over.
		/// </summary>
		public ExtraPalette LastParent { get; set; }

		/// <summary>
		/// The materials of the slots, for tutorials to dim.
		/// </summary>
		public List<Material> SlotsMaterials
		{
			get
			{
				List<Material> materials = new List<Material>();
				for (int i = 0; i < _slots.Count; i++)
				{
					if (_slots[i] != null)
					{
						materials.Add(_slots[i].SlotMaterial);
					}
				}
				return materials;
			}
		}

		private void Awake()
		{
			// A reference left unwired can come back as this object's own transform.
			if (_slotsParent == null || _slotsParent == transform)
			{
				_slotsParent = new GameObject("Slots").transform;
				_slotsParent.SetParent(transform, false);
			}
			RememberShownPosition();
		}

		/// <summary>
		/// The width of one slot when count slots share the bar: the bar runs down the side in the
		/// wide layout and across the screen otherwise, and the builder's tools take part of it.
		/// </summary>
		public static float GetSlotWidth(bool wide, int count, LevelPlayMode playMode)
		{
			float full = wide ? AbstractScreen.CANVAS_HEIGHT : AbstractScreen.SCREEN_WIDTH;
			if (playMode == LevelPlayMode.EditPainting)
			{
				full -= EDIT_TOOLS_WIDTH;
			}
			return full / Mathf.Max(1, count);
		}

		public void SetMode(bool editMode, bool testMode, bool proofMode)
		{
			// The corner marks the active colour while painting, where the eraser can also be
			// active.
			_showSelectionCorner = editMode && !testMode && !proofMode;
			RefreshSelection();
		}

		/// <summary>
		/// Bar for playing (or testing or proving) a puzzle: only the colours the puzzle uses get a
		/// slot, sharing the bar. The first of them becomes active.
		/// </summary>
		public void SetPalette(Palette palette, LevelInfo levelInfo, LevelPlayMode playMode, Action callback = null)
		{
			BuildRow(palette, playMode, false);
			KeepColoursOf(levelInfo);
			SelectColor(_slots.Count > 0 ? _slots[0].ColorIndex : 1, true);

			if (callback != null)
			{
				callback();
			}
		}

		/// <summary>
		/// Bar for painting in the builder. Its row is kept as LastParent for the palette chooser.
		/// Without animateIn the bar is shown in place at once.
		/// </summary>
		public void SetPalette(Palette palette, LevelPlayMode playMode, Action callback, bool overrideToDefaultHeight, bool animateIn)
		{
			BuildRow(palette, playMode, overrideToDefaultHeight);
			LastParent = _row;
			SelectColor(1, true);

			if (animateIn)
			{
				AnimateIn(1f, true);
			}
			else
			{
				AnimateIn(0f, false);
			}

			if (callback != null)
			{
				callback();
			}
		}

		/// <summary>
		/// A palette picked in the chooser becomes the bar's palette.
		/// </summary>
		public void ReplacePalette(ExtraPalette palette)
		{
			if (palette == null || palette.Palette == null)
			{
				return;
			}

			BuildRow(palette.Palette, _playMode, false);
			LastParent = _row;
			SelectColor(1, true);
		}

		private void BuildRow(Palette palette, LevelPlayMode playMode, bool overrideToDefaultHeight)
		{
			UnregisterSlots();
			if (_row != null)
			{
				// The palette chooser lets go of a row it was given once the row is gone.
				Destroy(_row.gameObject);
			}

			_playMode = playMode;
			if (palette == null)
			{
				_row = null;
				return;
			}

			bool wide = PuzzleLayout.Wide();
			int count = palette.Count;

			GameObject rowObject = new GameObject("Palette " + palette.Name);
			rowObject.layer = gameObject.layer;
			rowObject.AddComponent<RectTransform>();
			rowObject.transform.SetParent(_slotsParent, false);

			// One template slot as wide as the whole bar; the row splits it between the colours.
			float barWidth = GetSlotWidth(wide, 1, playMode);
			GameObject template = new GameObject("ColorSlot");
			template.layer = gameObject.layer;
			template.transform.SetParent(rowObject.transform, false);
			ColorSlot slot = template.AddComponent<ColorSlot>();
			slot.GetComponent<RectTransform>().sizeDelta = new Vector2(barWidth, PuzzleLayout.DEFAULT_PALETTE_HEIGHT);
			slot.GetComponent<BoxCollider2D>().size = new Vector2(barWidth, PuzzleLayout.DEFAULT_PALETTE_HEIGHT);

			_row = rowObject.AddComponent<ExtraPalette>();
			_row.SetPalette(palette.Name, palette, 0, overrideToDefaultHeight, true);

			// Slots are laid out from the row's left edge, so the row is centred on the bar.
			rowObject.transform.localPosition = new Vector3(-barWidth * 0.5f, 0f, 0f);

			_slots.Clear();
			ColorSlot[] slots = _row.ColorSlots;
			for (int i = 0; i < slots.Length && i < count; i++)
			{
				_slots.Add(slots[i]);
				slots[i].EventButtonPressed += HandleSlotPressed;
				slots[i].ToggleInputsBlocked(_inputsBlocked);
			}
			for (int i = count; i < slots.Length; i++)
			{
				slots[i].gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Hides the slots of colours the puzzle doesn't use and spreads the others over the bar.
		/// A puzzle without tiles keeps every colour.
		/// </summary>
		private void KeepColoursOf(LevelInfo levelInfo)
		{
			if (levelInfo == null || levelInfo.Tiles == null || levelInfo.Tiles.Count == 0 || _slots.Count == 0)
			{
				return;
			}

			HashSet<int> used = new HashSet<int>();
			for (int i = 0; i < levelInfo.Tiles.Count; i++)
			{
				used.Add(levelInfo.Tiles[i].Color);
			}

			List<ColorSlot> kept = new List<ColorSlot>();
			for (int i = 0; i < _slots.Count; i++)
			{
				if (used.Contains(_slots[i].ColorIndex))
				{
					kept.Add(_slots[i]);
				}
				else
				{
					_slots[i].EventButtonPressed -= HandleSlotPressed;
					_slots[i].gameObject.SetActive(false);
				}
			}

			if (kept.Count == 0)
			{
				return;
			}

			float barWidth = GetSlotWidth(PuzzleLayout.Wide(), 1, _playMode);
			float width = barWidth / kept.Count;
			for (int i = 0; i < kept.Count; i++)
			{
				RectTransform rect = kept[i].GetComponent<RectTransform>();
				kept[i].SetSize(new Vector2(width, rect.sizeDelta.y));
				rect.localPosition = new Vector3(width * (i + 1) - width * 0.5f, 0f, rect.localPosition.z);
			}

			_slots.Clear();
			_slots.AddRange(kept);
		}

		private void UnregisterSlots()
		{
			for (int i = 0; i < _slots.Count; i++)
			{
				if (_slots[i] != null)
				{
					_slots[i].EventButtonPressed -= HandleSlotPressed;
				}
			}
			_slots.Clear();
		}

		private void HandleSlotPressed(int colorIndex)
		{
			if (_inputsBlocked || !isActiveAndEnabled)
			{
				return;
			}

			SelectColor(colorIndex, true);

			Tutorial tutorial = SingletonPrefab<Tutorial>.Instance;
			tutorial.CompleteStep(TutorialStep.ColourSelect);
			tutorial.CompleteStep(TutorialStep.WorkshopColourSelect);
		}

		private void SelectColor(int colorIndex, bool notify)
		{
			_selectedColor = colorIndex;
			RefreshSelection();

			if (notify && EventColorSelected != null)
			{
				EventColorSelected(colorIndex);
			}
		}

		/// <summary>
		/// Marks the given colour as selected without telling anyone, so a tutorial can fix what
		/// the bar shows. A colour the palette doesn't have leaves no slot marked.
		/// </summary>
		public void OverrideSelectColor(int colorIndex)
		{
			SelectColor(colorIndex, false);
		}

		/// <summary>
		/// The eraser was picked instead of a colour.
		/// </summary>
		public void RemoveColorSelected()
		{
			_selectedColor = 0;
			RefreshSelection();
		}

		public void ToggleActiveSelectionCorner(bool show)
		{
			_showSelectionCorner = show;
			RefreshSelection();
		}

		private void RefreshSelection()
		{
			for (int i = 0; i < _slots.Count; i++)
			{
				if (_slots[i] != null)
				{
					_slots[i].SetSelected(_slots[i].ColorIndex == _selectedColor, _showSelectionCorner);
				}
			}
		}

		public void ToggleInputsBlocked(bool blocked)
		{
			_inputsBlocked = blocked;
			for (int i = 0; i < _slots.Count; i++)
			{
				if (_slots[i] != null)
				{
					_slots[i].ToggleInputsBlocked(blocked);
				}
			}
		}

		/// <summary>
		/// World position of the slot of a one-based colour; the bar's centre if there is none.
		/// </summary>
		public Vector2 GetSlotPosition(int colorIndex)
		{
			for (int i = 0; i < _slots.Count; i++)
			{
				if (_slots[i] != null && _slots[i].ColorIndex == colorIndex)
				{
					return _slots[i].transform.position;
				}
			}
			return _slotsParent.position;
		}

		#region Animation

		private void RememberShownPosition()
		{
			if (!_shownYKnown)
			{
				_shownY = _slotsParent.localPosition.y;
				_shownYKnown = true;
			}
		}

		/// <summary>
		/// Moves the bar into view over duration seconds; with stagger the slots also pop up one
		/// after another. A duration of 0 shows it at once.
		/// </summary>
		public void AnimateIn(float duration, bool stagger)
		{
			RememberShownPosition();
			StopAnims();
			_slotsParent.gameObject.SetActive(true);

			if (duration <= 0f)
			{
				_slotsParent.localPosition = new Vector3(_slotsParent.localPosition.x, _shownY, _slotsParent.localPosition.z);
				for (int i = 0; i < _slots.Count; i++)
				{
					if (_slots[i] != null)
					{
						_slots[i].transform.localScale = Vector3.one;
					}
				}
				return;
			}

			_slotsParent.DOLocalMoveY(_shownY, duration * 0.5f).SetEase(Ease.OutQuad);
			for (int i = 0; i < _slots.Count; i++)
			{
				if (_slots[i] == null)
				{
					continue;
				}
				Transform slot = _slots[i].transform;
				if (stagger)
				{
					slot.localScale = new Vector3(1f, 0f, 1f);
					slot.DOScale(Vector3.one, duration * 0.5f).SetDelay(i * SLOT_STAGGER).SetEase(Ease.OutBack);
				}
				else
				{
					slot.localScale = Vector3.one;
				}
			}
		}

		/// <summary>
		/// Moves the bar out of view; with stagger the slots drop one after another first.
		/// </summary>
		public void AnimateOut(float duration, bool stagger)
		{
			RememberShownPosition();
			StopAnims();

			if (duration <= 0f)
			{
				AnimateHideFirst();
				return;
			}

			float delay = 0f;
			if (stagger)
			{
				for (int i = 0; i < _slots.Count; i++)
				{
					if (_slots[i] != null)
					{
						_slots[i].transform.DOScale(new Vector3(1f, 0f, 1f), duration * 0.3f).SetDelay(i * SLOT_STAGGER).SetEase(Ease.InQuad);
					}
				}
				delay = _slots.Count * SLOT_STAGGER;
			}

			_slotsParent.DOLocalMoveY(_shownY + HIDDEN_OFFSET, duration * 0.5f).SetDelay(delay).SetEase(Ease.InQuad);
		}

		/// <summary>
		/// Puts the bar out of view at once, ready to animate in.
		/// </summary>
		public void AnimateHideFirst()
		{
			RememberShownPosition();
			StopAnims();
			_slotsParent.localPosition = new Vector3(_slotsParent.localPosition.x, _shownY + HIDDEN_OFFSET, _slotsParent.localPosition.z);
		}

		public void StopAnims()
		{
			_slotsParent.DOKill();
			for (int i = 0; i < _slots.Count; i++)
			{
				if (_slots[i] != null)
				{
					_slots[i].transform.DOKill();
				}
			}
		}

		#endregion

		private void OnDestroy()
		{
			UnregisterSlots();
		}
	}
}
