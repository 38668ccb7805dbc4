namespace KamiSolver
{
	/// <summary>
	/// How promising a solver move is. Joining moves merge regions of the same colour, second
	/// joining moves set up such a merge, and guesses are everything else.
	/// </summary>
	public enum MoveType
	{
		Guess,
		Joining,
		SecondJoining
	}
}
