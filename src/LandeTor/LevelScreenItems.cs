using System;
using TMPro;
using UnityEngine;

namespace LandeTor
{
	/// <summary>
	/// One layout's set of level screen controls: the panel, its buttons and the groups of items
	/// each play mode shows. The level screen holds a standard set and a notched-screen set.
	/// </summary>
	[Serializable]
	public class LevelScreenItems
	{
		public Transform _panel;

		[Header("Play")]
		public GameObject[] _playItems;
		public CanvasGroup _playButtonsCanvas;
		public LevelBuilderButton _homeButton;
		public LevelBuilderButton _tipsButton;
		public Transform _hintsButtonPlayMode;
		public Transform _resetButtonPlayMode;
		public Transform _movesButtonPlayMode;
		public TextMeshProUGUI _currentMoveCountText;

		[Header("Edit")]
		public GameObject _editModePanel;
		public GameObject[] _editItems;
		public GameObject[] _editTestItems;
		public CanvasGroup _editButtonsCanvas;
		public CanvasGroup _modeButtonCanvas;
		public LevelBuilderButton _modeButton;
		public LevelBuilderButton _paletteButton;
		public LevelBuilderButton _toolsButtons;
		public LevelBuilderButton[] _editModeButtons;
		public RemoveColorButton _removeColorButton;
		public TextMeshProUGUI _editModeTargetText;

		[Header("Test")]
		public GameObject _testModePanel;
		public GameObject[] _testItems;
		public LevelBuilderButton[] _testModeButtons;
		public LevelBuilderButton _testModeHomeButton;
		public CanvasGroup _testModeTextCanvas;
	}
}
