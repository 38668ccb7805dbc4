/*
 * Searches depth-first for the shortest move sequence that leaves one colour. Each level builds a
 * PuzzleStage of candidate moves, applies one, recurses and then undoes it, so the node graph
 * returns to its prior state after every branch. Finding a solution lowers _BestTurns, which
 * tightens both the moves left for later branches and which moves they may try.
 */
using System;
using System.Collections.Generic;

using KamiModel;
using KamiSolver;
using UnityEngine;

public class SolverASync : ASyncJob {
	public PuzzleModel ThePuzzle;
	public KamiSolver.Move[] BestMoves { get { return this._BestMoves; } }
	
	// --- task data ---
	private KamiSolver.PuzzleNodes	_Nodes;
	private int						_BestTurns;
	private KamiSolver.Move[]		_BestMoves;

	private List<KamiSolver.Move[]>	_cachedMoveLists;
	private int						_maxMovesPerTurn;

	// --- SOLVE ---

	protected override void ThreadFunction ()
	{
		 GamePuzzleToNodes puzzleConvertor = new GamePuzzleToNodes();
		 this._Nodes = puzzleConvertor.MakeNodes(this.ThePuzzle);
		 // MakeNodes returns null when the regions form more than one island.
		 if (this._Nodes == null) { //this pattern is invalid... (has islands)
			return;
		 }
		 
		 this._cachedMoveLists = null;

		 // This is the upper bound on moves per stage, one per node per other colour; for example,
		 // 10 nodes and 4 colours give 30 slots.
		 _maxMovesPerTurn = _Nodes.Nodes.Length * (_Nodes.ColorsActive()-1);
		 
         this._BestTurns = Int32.MaxValue;
		 
		 // Passing Int32.MaxValue as moves left matches none of the stage's restrictions, so the
		 // first stage offers all moves.
		 PuzzleStage			FirstMoves  = new PuzzleStage(_Nodes, Int32.MaxValue, this.GetMoveListFor(1));
		       PerformMoves (FirstMoves.MovesArray, FirstMoves.MovesCount, 1);
	} 

	private void PerformMoves(Move[] moves, int movesCount, int moveNum) {
		 if (moves == null)	{
			 return;
		 }
		 int n		= -1;
		 int max	= movesCount;
		 while(++n < max)
		 {
			Move move 			= moves[n];
			
			  // Recomputed for each move because a solution found in an earlier sibling lowers
			  // _BestTurns.
			  int movesLeft 	= this._BestTurns - moveNum;
			     var colorsActive  = _Nodes.ColorsActive();
			 // When movesLeft equals the active colours minus 2, only final moves are tried; at
			 // colours minus 1, final or joining moves; at equal counts, final, joining or
			 // second-joining moves; otherwise all moves.
			 if (movesLeft == colorsActive-2) {
				if (!move.IsFinal) {
				   continue;
				}
			 } else if (movesLeft == colorsActive-1) {
				if (!move.IsFinal && move.TheType != MoveType.Joining) {
				   continue;
				}
			 } else if (movesLeft == colorsActive) {
				if (!move.IsFinal && move.TheType != MoveType.Joining && move.TheType != MoveType.SecondJoining) {
				   continue;
				}
			 }
			 
			 //apply move
			   this._Nodes.PerformMove(move);
			 if (!this.IsComplete())
			 { 				
				if (movesLeft > 1)
				{
				   PuzzleStage	Next  = new PuzzleStage(this._Nodes, movesLeft-1, GetMoveListFor(moveNum + 1));
				         PerformMoves (Next.MovesArray, Next.MovesCount, moveNum + 1);
				}
			 } else {
				this._BestTurns    = moveNum;
				this._BestMoves    = _Nodes.GetTakenMoves();
				LogDepth("COMPLETE "+_BestTurns, moveNum);
			 }
			 // Undo runs on both paths, so each sibling starts from the same graph.
			 this._Nodes.UndoMove();
		 }
	}
	
	
	private bool IsComplete()
	{
	 	return this._Nodes.ColorsActive() == 1;
	}
	
	private static void LogDepth(String msg, int depth)
	{
		while (depth-- >= 0){
		   msg = "-" + msg;
		}
	}
	
	

/// <summary>
/// Keeps one array per depth, reused across calls. The array for a depth is overwritten only by the
/// next stage at that depth, which starts after the previous one has finished.
/// </summary>
private KamiSolver.Move[] GetMoveListFor(int depth) {
	if (this._cachedMoveLists == null) {
		this._cachedMoveLists = new List<KamiSolver.Move[]>();
	}
	while (this._cachedMoveLists.Count < depth) {
		this._cachedMoveLists.Add(new KamiSolver.Move[this._maxMovesPerTurn]);
	}
	return this._cachedMoveLists[depth-1];
}
}
//END OF SOLVER JOB
