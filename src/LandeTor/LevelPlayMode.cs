namespace LandeTor
{
	/// <summary>
	/// What the level screen is doing with a puzzle: playing it, painting it in the builder,
	/// testing the painting, looking at the builder options, proving a score before publishing, or
	/// playing in AR.
	/// </summary>
	public enum LevelPlayMode
	{
		Play,
		EditPainting,
		EditTest,
		EditOptions,
		Proof,
		AR
	}
}
