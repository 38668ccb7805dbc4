using System;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;

/// <summary>
/// The bubble of one tutorial step: its localised text, placed at the step's position with an
/// arrow pointing the step's way, fading in when populated and out when closed.
/// </summary>
[RequireComponent(typeof(RectTransform), typeof(CanvasGroup))]
public class TutorialPopup : MonoBehaviour
{
	private const float FADE_TIME = 0.25f;
	private const float ARROW_OFFSET = 90f;

	[SerializeField] private TextMeshProUGUI _text;
	[SerializeField] private RectTransform _arrow;

	private CanvasGroup _canvasGroup;
	private bool _closing;

	public TutorialStepVO Step { get; private set; }

	private void Awake()
	{
		_canvasGroup = GetComponent<CanvasGroup>();
		if (_text == null)
		{
			GameObject textObject = new GameObject("Text");
			textObject.transform.SetParent(transform, false);
			_text = textObject.AddComponent<TextMeshProUGUI>();
		}
		// A reference left unwired can come back as this object's own rect.
		if (_arrow == null || _arrow == transform)
		{
			GameObject arrowObject = new GameObject("Arrow");
			_arrow = arrowObject.AddComponent<RectTransform>();
			_arrow.SetParent(transform, false);
		}
	}

	/// <summary>
	/// Shows the step at a position in the tutorial canvas.
	/// </summary>
	public void Populate(TutorialStepVO step, Vector2 position)
	{
		Step = step;
		_text.text = ScriptLocalization.Get(step.TextKey);
		transform.localPosition = new Vector3(position.x, position.y, 0f);
		PointArrow(step.ArrowDirection);
		FadeIn();
	}

	/// <summary>
	/// Shows the step with x given in the tutorial camera's world (such as a button's position),
	/// and y from the step.
	/// </summary>
	public void Populate(TutorialStepVO step, float worldX, float y)
	{
		Step = step;
		_text.text = ScriptLocalization.Get(step.TextKey);

		Transform parent = transform.parent;
		float localX = worldX;
		if (parent != null)
		{
			localX = parent.InverseTransformPoint(new Vector3(worldX, parent.position.y, parent.position.z)).x;
		}
		transform.localPosition = new Vector3(localX, y, 0f);
		PointArrow(step.ArrowDirection);
		FadeIn();
	}

	/// <summary>
	/// Fades out, then calls back and removes itself.
	/// </summary>
	public void Close(Action onClosed)
	{
		if (_closing)
		{
			return;
		}
		_closing = true;

		_canvasGroup.DOKill();
		_canvasGroup.DOFade(0f, FADE_TIME).OnComplete(() =>
		{
			if (onClosed != null)
			{
				onClosed();
			}
			Destroy(gameObject);
		});
	}

	/// <summary>
	/// The arrow sits on the side of the bubble it points to.
	/// </summary>
	private void PointArrow(Direction direction)
	{
		Vector3 offset;
		float angle;
		switch (direction)
		{
			case Direction.Up:
				offset = new Vector3(0f, ARROW_OFFSET, 0f);
				angle = 0f;
				break;
			case Direction.Left:
				offset = new Vector3(-ARROW_OFFSET, 0f, 0f);
				angle = 90f;
				break;
			case Direction.Right:
				offset = new Vector3(ARROW_OFFSET, 0f, 0f);
				angle = -90f;
				break;
			default:
				offset = new Vector3(0f, -ARROW_OFFSET, 0f);
				angle = 180f;
				break;
		}
		_arrow.localPosition = offset;
		_arrow.localRotation = Quaternion.Euler(0f, 0f, angle);
	}

	private void FadeIn()
	{
		_closing = false;
		_canvasGroup.DOKill();
		_canvasGroup.alpha = 0f;
		_canvasGroup.DOFade(1f, FADE_TIME);
	}
}
