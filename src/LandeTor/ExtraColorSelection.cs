using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace LandeTor
{
	/// <summary>
	/// The builder's palette chooser: a row for every builder palette, classic ones first and then
	/// the special ones under their tab, which slides up over the puzzle. The row of the palette in
	/// use is the palette bar's own row. Palettes that story progress hasn't unlocked are locked.
	/// </summary>
	public class ExtraColorSelection : MonoBehaviour
	{
		/// <summary>
		/// Seconds the chooser takes to slide in or out.
		/// </summary>
		public const float MOVE_SPEED = 0.4f;

		private const float ROW_HEIGHT = 210f;
		private const float TAB_HEIGHT = 120f;
		private const float HIDDEN_Y = -2200f;
		private const int MAX_UNLOCK_PAGES = 100;

		public delegate void PaletteSelectedEvent(ExtraPalette palette);
		public delegate void SpecialTabEvent(Transform specialTab);

		public event PaletteSelectedEvent EventPaletteSelected;
		public event SpecialTabEvent EventReadyForSpecialPaletteTutorial;

		[SerializeField] private Transform _holder;
		[SerializeField] private Transform _specialTab;

		private Camera _camera;
		private readonly List<ExtraPalette> _rows = new List<ExtraPalette>();
		private readonly List<ExtraPalette> _ownRows = new List<ExtraPalette>();
		private ExtraPalette _currentRow;
		private Palette _currentPalette;
		private bool _showing;
		private bool _hasSpecial;
		private float _shownY;
		private float _scroll;
		private float _maxScroll;
		private Vector3 _lastDragWorld;
		private bool _dragging;

		public bool Showing
		{
			get { return _showing; }
		}

		private void Awake()
		{
			// A reference left unwired can come back as this object's own transform.
			if (_holder == null || _holder == transform)
			{
				_holder = new GameObject("Palettes").transform;
				_holder.SetParent(transform, false);
			}
			if (_specialTab == null || _specialTab == transform || _specialTab == _holder)
			{
				_specialTab = new GameObject("SpecialTab").transform;
			}
			if (_specialTab.parent != _holder)
			{
				_specialTab.SetParent(_holder, false);
			}
			_shownY = _holder.localPosition.y;
			_holder.localPosition = new Vector3(_holder.localPosition.x, HIDDEN_Y, _holder.localPosition.z);
			_holder.gameObject.SetActive(false);
		}

		/// <summary>
		/// The camera that draws the chooser, used to follow drags.
		/// </summary>
		public void SetCamera(Camera camera)
		{
			_camera = camera;
		}

		/// <summary>
		/// Builds a row for every builder palette. The palette in use keeps the given row (the
		/// palette bar's), which is not moved.
		/// </summary>
		public void CreatePaletteHolders(ExtraPalette current, Palette currentPalette)
		{
			ClearRows();

			// Rows find their slots among active children, so they are built with the chooser
			// active.
			bool wasActive = _holder.gameObject.activeSelf;
			_holder.gameObject.SetActive(true);

			_currentRow = current;
			_currentPalette = currentPalette != null ? currentPalette : (current != null ? current.Palette : null);

			Palette[] classic = ResourceUtils.GetPalettes(PaletteType.Classic);
			Palette[] special = ResourceUtils.GetPalettes(PaletteType.Special);
			_hasSpecial = special != null && special.Length > 0;

			float y = 0f;
			int index = 0;
			AddRows(classic, ref y, ref index);

			_specialTab.gameObject.SetActive(_hasSpecial);
			if (_hasSpecial)
			{
				_specialTab.localPosition = new Vector3(0f, y - TAB_HEIGHT * 0.5f, 0f);
				y -= TAB_HEIGHT;
				AddRows(special, ref y, ref index);
			}

			if (_currentRow != null && !_rows.Contains(_currentRow))
			{
				Register(_currentRow);
			}

			_maxScroll = Mathf.Max(0f, -y - ROW_HEIGHT * 4f);
			MarkCurrent();

			_holder.gameObject.SetActive(wasActive || _showing);
		}

		private void AddRows(Palette[] palettes, ref float y, ref int index)
		{
			if (palettes == null)
			{
				return;
			}

			for (int i = 0; i < palettes.Length; i++)
			{
				Palette palette = palettes[i];
				if (palette == null)
				{
					continue;
				}

				ExtraPalette row = CreateRow(palette, index);
				row.transform.localPosition = new Vector3(-AbstractScreen.SCREEN_WIDTH * 0.5f, y - ROW_HEIGHT * 0.5f, 0f);
				Register(row);

				int pages = PagesToUnlock(palette);
				if (pages > 0 && AbstractSingleton<SaveLoadManager>.Instance.GetPagesComplete(LevelType.Story) < pages)
				{
					row.Lock();
				}

				y -= ROW_HEIGHT;
				index++;
			}
		}

		private ExtraPalette CreateRow(Palette palette, int index)
		{
			GameObject rowObject = new GameObject("Palette " + palette.Name);
			rowObject.layer = gameObject.layer;
			rowObject.AddComponent<RectTransform>();
			rowObject.transform.SetParent(_holder, false);

			GameObject template = new GameObject("ColorSlot");
			template.layer = gameObject.layer;
			template.transform.SetParent(rowObject.transform, false);
			ColorSlot slot = template.AddComponent<ColorSlot>();
			Vector2 size = new Vector2(AbstractScreen.SCREEN_WIDTH, ROW_HEIGHT * 0.8f);
			slot.GetComponent<RectTransform>().sizeDelta = size;
			slot.GetComponent<BoxCollider2D>().size = size;

			ExtraPalette row = rowObject.AddComponent<ExtraPalette>();
			row.SetPalette(palette.Name, palette, index, true, false);
			_ownRows.Add(row);
			return row;
		}

		/// <summary>
		/// Story pages needed to unlock a palette; 0 for one that is always open.
		/// </summary>
		private static int PagesToUnlock(Palette palette)
		{
			for (int pages = 1; pages <= MAX_UNLOCK_PAGES; pages++)
			{
				if (PaletteConfig.GetPaletteForPagesUnlocked(pages) == palette.Name)
				{
					return pages;
				}
			}
			return 0;
		}

		private void Register(ExtraPalette row)
		{
			row.EventPaletteSelected -= HandlePaletteSelected;
			row.EventPaletteSelected += HandlePaletteSelected;
			_rows.Add(row);
		}

		private void ClearRows()
		{
			for (int i = 0; i < _rows.Count; i++)
			{
				if (_rows[i] != null)
				{
					_rows[i].EventPaletteSelected -= HandlePaletteSelected;
				}
			}
			for (int i = 0; i < _ownRows.Count; i++)
			{
				if (_ownRows[i] != null)
				{
					Destroy(_ownRows[i].gameObject);
				}
			}
			_rows.Clear();
			_ownRows.Clear();
			_currentRow = null;
		}

		/// <summary>
		/// The palette bar made a new row for the palette in use.
		/// </summary>
		public void SetCurrentPalette(ExtraPalette current, Palette palette)
		{
			if (_currentRow != null && _currentRow != current && !_ownRows.Contains(_currentRow))
			{
				_currentRow.EventPaletteSelected -= HandlePaletteSelected;
				_rows.Remove(_currentRow);
			}

			_currentRow = current;
			_currentPalette = palette;
			if (current != null && !_rows.Contains(current))
			{
				Register(current);
			}
			MarkCurrent();
		}

		/// <summary>
		/// No palette counts as the one in use any more.
		/// </summary>
		public void DisableCurrentPalette()
		{
			_currentPalette = null;
			MarkCurrent();
		}

		/// <summary>
		/// The row of the palette in use is brought forward, the others sit behind it.
		/// </summary>
		private void MarkCurrent()
		{
			for (int i = 0; i < _rows.Count; i++)
			{
				ExtraPalette row = _rows[i];
				if (row == null)
				{
					continue;
				}
				bool current = _currentPalette != null && row.Palette != null && row.Palette.Name == _currentPalette.Name;
				if (current)
				{
					row.SetToFront();
				}
				else
				{
					row.SetToMiddle();
				}
			}
		}

		public void Show()
		{
			_showing = true;
			_scroll = 0f;
			_holder.gameObject.SetActive(true);
			if (_currentRow != null)
			{
				_currentRow.gameObject.SetActive(true);
			}

			_holder.DOKill();
			_holder.DOLocalMoveY(_shownY, MOVE_SPEED).SetEase(Ease.OutQuad).OnComplete(HandleShown);

			SingletonPrefab<Tutorial>.Instance.CompleteStep(TutorialStep.OpenPalettes);
		}

		private void HandleShown()
		{
			if (_showing && _hasSpecial && _specialTab.gameObject.activeInHierarchy
				&& SingletonPrefab<Tutorial>.Instance.ShouldShowStep(TutorialStep.SpecialPalette)
				&& EventReadyForSpecialPaletteTutorial != null)
			{
				EventReadyForSpecialPaletteTutorial(_specialTab);
			}
		}

		/// <summary>
		/// Slides the chooser away. With hideAll the palette bar's row goes too.
		/// </summary>
		public void Hide(bool hideAll = false)
		{
			_showing = false;
			_dragging = false;
			_holder.DOKill();
			_holder.DOLocalMoveY(HIDDEN_Y, MOVE_SPEED).SetEase(Ease.InQuad).OnComplete(() =>
			{
				if (!_showing)
				{
					_holder.gameObject.SetActive(false);
				}
			});

			if (hideAll && _currentRow != null)
			{
				_currentRow.gameObject.SetActive(false);
			}
		}

		private void HandlePaletteSelected(ExtraPalette palette, int index)
		{
			if (!_showing || palette == null)
			{
				return;
			}

			Tutorial tutorial = SingletonPrefab<Tutorial>.Instance;
			tutorial.CompleteStep(TutorialStep.SelectPalette);
			tutorial.CompleteStep(TutorialStep.SpecialPalette);

			_currentPalette = palette.Palette;
			MarkCurrent();

			if (EventPaletteSelected != null)
			{
				EventPaletteSelected(palette);
			}
		}

		/// <summary>
		/// While shown, a vertical drag scrolls the rows.
		/// </summary>
		private void Update()
		{
			if (!_showing || _camera == null || _maxScroll <= 0f)
			{
				return;
			}

			bool down = Input.GetMouseButton(0);
			if (!down)
			{
				_dragging = false;
				return;
			}

			Vector3 world = _camera.ScreenToWorldPoint(Input.mousePosition);
			if (_dragging)
			{
				Vector3 localDelta = _holder.parent != null ? _holder.parent.InverseTransformVector(world - _lastDragWorld) : world - _lastDragWorld;
				_scroll = Mathf.Clamp(_scroll + localDelta.y, 0f, _maxScroll);
				_holder.localPosition = new Vector3(_holder.localPosition.x, _shownY + _scroll, _holder.localPosition.z);
			}
			_lastDragWorld = world;
			_dragging = true;
		}

		private void OnDestroy()
		{
			ClearRows();
		}
	}
}
