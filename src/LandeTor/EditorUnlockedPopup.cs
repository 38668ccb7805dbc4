/*
 * Shows a popup with a hexagon icon carrying the localized build text, plus two buttons that
 * report index 0 and a back button that reports 1. Begin reads an optional int callback from the
 * info data, builds the icon, wires the buttons and animates in. Any press dismisses the current
 * overlay.
 */
using System;
using UnityEngine;

namespace LandeTor
{
	public class EditorUnlockedPopup : AbstractPopup {

		private const float SCALE = 160.0f;

		[Header("References")]
		[SerializeField] private Transform _iconParent;
		[SerializeField] private KamiPopupGenericButton _editorButton;
		[SerializeField] private KamiPopupGenericButton _editorIconButton;
		[SerializeField] private KamiPopupGenericButton _backButton;
		[SerializeField] private Texture2D _editorTexture;
		[SerializeField] private GameObject _buttonTextPrefab;

		private System.Action<int> _callback;
		private Material _iconMaterial;
		private int _materialAlphaID;

		public override void Begin(OverlayInfo info, PopupAnim anim = PopupAnim.Fade)
		{
			// info itself must not be null; only its Data may be.
			if ((info.Data != null) && (info.Data.HasKey<System.Action<int>>("callback")))
			{
				_callback = info.Data.Get<System.Action<int>>("callback");
			}

			GenerateIcon();

			_editorButton.Init(0);
			_editorIconButton.Init(0);
			_backButton.Init(1);

			_editorButton.OnClick += HandleButtonClick;
			_editorIconButton.OnClick += HandleButtonClick;
			_backButton.OnClick += HandleButtonClick;

			GetComponent<RectTransform>().localPosition = Vector3.zero;
			base.Begin(info, anim);
		}

		public override void Dismiss(PopupAnim anim = PopupAnim.Fade)
		{
			base.Dismiss(anim);
		}

		private void HandleButtonClick( int index )
		{
			// Only index 0 reaches the callback, with 0; the back button and Escape just play a
			// sound before the dismiss.
			if (index == 0)
			{
				if (_callback != null)
				{
					_callback(index);
				}
			}
			else
			{
				SoundProxy.Instance.PlaySFX(Sounds.BUTTONS_B[1], SoundProxy.BUTTON_VOLUME);
			}

			OverlayManager.Instance.DismissCurrentOverlay();
		}

		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				HandleButtonClick(1);
			}

			// The hexagon is a mesh renderer, which CanvasGroup alpha does not reach, so its
			// material alpha is copied from the group each frame to fade with the rest.
			if (_iconMaterial != null)
			{
				_iconMaterial.SetFloat(_materialAlphaID, _canvasGroup.alpha);
			}
		}

		private void GenerateIcon()
		{
			int layer = LayerMask.NameToLayer("Overlay");
			MeshRenderer hex;
			hex = MeshHelper.GenerateHexagon(transform, layer, HexToColor.ToColor("F3F1F0FF"), SCALE);

			string materialName = "ScorePaperPrelitWS";
			// Copying the loaded material means the per-frame alpha writes touch only this popup's
			// icon, not the shared asset.
			_iconMaterial = new Material(Resources.Load<Material>("Materials/" + materialName));

			hex.material = _iconMaterial;
			_materialAlphaID = Shader.PropertyToID("_Alpha");

			// The hexagon's parent object is what gets moved under a new 320 by 320 container
			// below _iconParent.
			GameObject clone = hex.transform.parent.gameObject;

			GameObject parent = new GameObject("BuildIconParent");
			RectTransform parentRect = parent.AddComponent<RectTransform>();

			parentRect.SetParent(_iconParent);
			parentRect.sizeDelta = new Vector2(320,320);
			parentRect.Reset();

			clone.transform.SetParent(parentRect);
			clone.transform.Reset();

	        GameObject text = GameObject.Instantiate(_buttonTextPrefab);
	        text.transform.SetParent(parentRect);
	        text.transform.localPosition = Vector3.zero;
	        text.transform.localScale = Vector3.one;

	        TMPro.TextMeshProUGUI textMesh = text.GetComponent<TMPro.TextMeshProUGUI>();
	        textMesh.text = I2.Loc.ScriptLocalization.Get("_MM_BUILD");
	        textMesh.color = HexToColor.ToColor("414141FF");

			 // The label shrinks to fit its 238 by 270 box and never grows past size 55.
			 textMesh.enableAutoSizing = true;
	        textMesh.fontSizeMax = 55.0f;
			
			textMesh.GetComponent<RectTransform>().sizeDelta = new Vector2(238, 270);



		}

	}
}
