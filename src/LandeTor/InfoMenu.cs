using TMPro;
using UnityEngine;

namespace LandeTor
{
	/// <summary>
	/// The credits and info menu. It shows the game's version with any active code modes, and its
	/// code button opens the popup where a gift or mode code is typed.
	/// </summary>
	public class InfoMenu : HomepageMenu
	{
		[SerializeField] private TextMeshProUGUI _versionText;
		[SerializeField] private ColliderButton _codeButton;

		public override void InitialiseValues()
		{
			RefreshVersionText();
			base.InitialiseValues();
		}

		public override void FadeIn()
		{
			RefreshVersionText();
			base.FadeIn();
		}

		public void RefreshVersionText()
		{
			_versionText.text = CodeManager.Instance != null ? CodeManager.Instance.GetCodeVersionString() : Application.version;
		}

		private void HandleCodeButtonPressed()
		{
			if (_inputsBlocked || !AbstractSingleton<InputManager>.Instance.InputAllowed(InputType.UI))
			{
				return;
			}

			// With no callback in its data, the popup hands the typed code to CodeManager.
			SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("KamiPopupGift", new SObject()), new PopupSettings(PopupAnim.VerticalMoveFade));
		}

		protected override void RegisterEvents()
		{
			base.RegisterEvents();
			_codeButton.EventButtonPressed += HandleCodeButtonPressed;
		}

		protected override void UnregisterEvents()
		{
			base.UnregisterEvents();
			_codeButton.EventButtonPressed -= HandleCodeButtonPressed;
		}
	}
}
