namespace KamiModel
{
	/// <summary>
	/// One planned step of an exit or reset animation: the transition to run, the tile it was
	/// planned from and its start time on the planning timeline.
	/// </summary>
	public class ExitTransition
	{
		public Tile FromTile;
		public Transition TheTransition;
		public float Time;
		/// <summary>
		/// How many forced transitions have already been fed out of the target tile of this plan.
		/// </summary>
		public int ResetForceOut;
	}
}
