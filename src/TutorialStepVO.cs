using UnityEngine;

/// <summary>
/// How one tutorial step is shown: where its popup sits, the localisation term of its text, which
/// way its arrow points, what input stays allowed while it shows and how it completes.
/// </summary>
public class TutorialStepVO
{
	public Vector3 Position { get; private set; }
	public string TextKey { get; private set; }
	public Direction ArrowDirection { get; private set; }
	public bool AllowGameInput { get; private set; }
	public bool AllowUIInput { get; private set; }
	public bool TapAnywhereToComplete { get; private set; }
	/// <summary>
	/// Position of the step within its tutorial, from 0; -1 for a step that stands alone.
	/// </summary>
	public int StepIndex { get; private set; }

	public TutorialStepVO(Vector3 position, string textKey, Direction arrowDirection, bool allowGameInput, bool allowUIInput, bool tapAnywhereToComplete, int stepIndex)
	{
		Position = position;
		TextKey = textKey;
		ArrowDirection = arrowDirection;
		AllowGameInput = allowGameInput;
		AllowUIInput = allowUIInput;
		TapAnywhereToComplete = tapAnywhereToComplete;
		StepIndex = stepIndex;
	}
}
