using System;
using System.Collections.Generic;

namespace KamiSolver
{
	/// <summary>
	/// Collects the candidate moves for one search depth into a reused array and sorts them best
	/// first.
	/// </summary>
	public class PuzzleStage {
		private PuzzleNodes		Nodes; //reference
 		public Move[] 			MovesArray;
		public int 				MovesCount;
		private int 			NumColors;
		private bool			AllowOnlyFinal;
		private bool			AllowOnlyJoining;
		public PuzzleStage(PuzzleNodes _Nodes, int movesLeft, Move[] movesArray){
			Nodes = _Nodes;
			NumColors = _Nodes.ColorCount.Length;
			
			// MovesCount starts at -1 because _AddMovesForNode pre-increments it. After
			// FindPossibleMoves it holds the last index, and the later increment turns it into a
			// count, e.g. index 2 becomes 3 moves.
			MovesCount  = -1;
			MovesArray  = movesArray;
			int activeColors = _Nodes.ColorsActive();

			// For example, with 5 active colours, 3 moves left sets AllowOnlyFinal and 4 sets
			// AllowOnlyJoining.
			if (movesLeft == activeColors-2) {
				//if before final move, and final colors exists, then only final Moves	
				AllowOnlyFinal = true;
			} else if (movesLeft == activeColors-1) {
				//if before final move, and no final colors exists allow only joining moves
				AllowOnlyJoining = true;
			} else if (movesLeft == activeColors) {
			     //healthy lifecycle, only normal moves allowed
			}
			
			//ADD AVAILABLE MOVES   --------------
			FindPossibleMoves();
			
			//if some of possible moves, converts one color into other.
			MovesCount++;
			if (!AllowOnlyFinal) {
			   //JOINING MOVES
			   FindJoiningMoves();
			} 
			
			if (!AllowOnlyFinal && !AllowOnlyJoining) {
			   //SECUNDARY JOINING MOVES => more general algorythm included
			   FindSecondaryJoiningMoves();
			}

			if (MovesArray != null)
			{
  				// Only the filled part is sorted; slots past MovesCount still hold moves from
  				// earlier stages.
  				Array.Sort(MovesArray, 0, MovesCount, SortMoves.GetInstance());
			}
		}
		
		
		//if there are final colors, the AllowOnlyFinal is set.
		//if we don't exit here, we'll have more moves
		private void FindPossibleMoves()
		{
		 // Any colour with a single node limits this stage to moves from those nodes.
		 if (AddMovesFinalColors()) {
			return;
		 }
		 if (!AllowOnlyFinal) {
			AddAllMoves();
		 }
		}
		
		//count, but not finish!
		private int FindJoiningMoves()
		{
		 int				foundJoiningMovesCount 	= 0;
		 int[] 			copyTheColorCount 		= Nodes.ColorCount;
		 int mc = -1; int mTotal = MovesCount;
		 while ( ++mc < mTotal)
		 {
			Move move = MovesArray[mc];
			//array might contain nulls
			if (move == null) {
			   break;
			}
			int myColor		   = move.TheColor;
			// The move reaches every node of its colour, so that colour's count drops to 1. For
			// example, 4 nodes of colour 3 all touching the clicked node give 4 + 1 - 4 = 1.
			if ( copyTheColorCount[myColor] == move.NewNeighboursCount )
			{
			   foundJoiningMovesCount++;
			   move.TheType = MoveType.Joining;
			}
		 }
		 return foundJoiningMovesCount;
		}
		

		/// <summary>
		/// Secondary joining moves.
		/// </summary>
		private int FindSecondaryJoiningMoves()
		{
		 int count = 0;
		 Move[] moveArray = MovesArray;
		 int mc = -1; int mTotal = MovesCount;
		 while ( ++mc < mTotal)
		 {
			count += _FindSecondaryJoiningMovesForMove(moveArray[mc]);
		 }
		 return count;
		}
		
		// Node is the one that is dying. 
		// I guess it checks every color what influence would it make.
		// Assuming that nodes in some node color join 2 colors - 
		// then if there is some lonely color with total join possibility -
		// we want to do it.
		// This method returns the number of total joins found.
		// Assigns a value to JoinedInfluence for sorting algorythm.
		// The move is checked for color at numberous places.
		private int _FindSecondaryJoiningMovesForMove(Move move)
		{
		 // Joining moves keep the JoinedInfluence of 0 set by Reset or by the constructor.
		 if (move.TheType == MoveType.Joining) {
			return 0;
		 }
		 int count = 0;
		 int col;
		 NeighbourList		GNeighbours			 = move.TheNode.Neighbours;
		 int[] 				theUniqueColorCount	 = Nodes.UniqueColorCount;
		 
		 NeighbourList 		afterMoveNeighbours = move.GetAfterMoveNeighbours();
		 int[] 				NeighboursAvailColors = afterMoveNeighbours.UniqueCounts;
		 
		 var cols = NeighboursAvailColors.Length;
		 float influence = 0f;
		 // Per colour, cnt is how many unique nodes of it touch after the move, and total is how
		 // many exist. Only colours whose reach grows add anything: (cnt/total)^3, e.g. 2 of 4
		 // gives 0.125, quartered for the clicked colour. Reaching all nodes of a colour with more
		 // than one node adds 1 and turns a Guess into SecondJoining.
		 for (col=0; col< cols; col++)
		 {
			 int cnt		 = NeighboursAvailColors[col];
			 int total 	 = theUniqueColorCount[col];
			 if (move.TheNode.Color == col)
			 {
			 	total--; //move.TheNode doesn't exist into neighbours, so unique count is off by 1.
			 	cnt--;
			 }

			 if (cnt == 0 || total == 0) {
				continue;
			 }
			  
			 List<Node> ngbrList  = GNeighbours.Colors[col];

			 if ( cnt > (ngbrList == null ? 0 : ngbrList.Count))
			 {
				float perc = UnityEngine.Mathf.Pow(cnt*1f/(total*1f), 3f);
				//clicking on same color, joining will be done anywhere so influence is reduced.
				if (move.TheNode.Color == col) {
			       	perc *= 0.25f;
			   	}
			   	
				if (total > 1 && total == cnt)
				{
				   perc = 1;
				   if (move.TheType == MoveType.Guess)
				   {
					  count++;
					  move.TheType = MoveType.SecondJoining;
				   }
				}
				influence += perc;
			 }
		 }
		 
		 move.JoinedInfluence = influence;
		 return count;
	    }
	

		
		//if there are final colors, the AllowOnlyFinal is set.
		private bool AddMovesFinalColors()
		{
		 // Returning true makes FindPossibleMoves skip AddAllMoves. Only the first active unique
		 // node of each single-node colour gets moves.
		 int 			finalColors   = Nodes.ColorsFinal();
		 if (finalColors == 0) {
			return false;
		 }
		 int[]			colors			 	  = Nodes.ColorCount;
		 for (var ci = 0; ci < NumColors; ci++)
		 {
			if (colors[ci] == 1)
			{
			   Node[]	nodes		 = Nodes.Nodes;
			   int nc    = -1; int total=nodes.Length;
			   while (++nc < total)
			   {
				  Node node = nodes[nc];
				  if (node.isDisabled == 0 && !node.isDuplicate && node.Color == ci) {
				     _AddMovesForNode(node, true);
					 break;
				  }
			   }
			}
		 }
		 return true;
		}
		
		
		private void AddAllMoves()
		{
		 Node[] nodes = Nodes.Nodes;
		 int nc    = -1; int total=nodes.Length;;
		 while (++nc < total)
		 {
			_AddMovesForNode(nodes[nc]);
		 }
		}
		
		
		/// <summary>
		/// Duplicate and disabled nodes give no moves. A move to a colour is added when at least
		/// two of its nodes touch, or when that colour's only node does.
		/// </summary>
		private void _AddMovesForNode(Node node, bool isFinalOfColor=false)
		{
		 if (node.isDuplicate || node.isDisabled > 0) {
			   return;
		 }

		 NeighbourList neighbours	 = node.Neighbours;
		 int myColor		  = node.Color;
		 int col, cols;
		 List<Node> nodesList;
		 int[] uniqueColorsArr 	 = Nodes.ColorCount;
		 cols 					 = uniqueColorsArr.Length;
		 
		 //for each possible neighbour color that is not mine.
		 for (col = 0; col < cols; col++)
		 {
			if (col == myColor) {
				continue;
			}
			//list can be uninitialized, so it is null
			nodesList = neighbours.GetListForColor(col);
			if (nodesList != null) 
			{
				var newCount = nodesList.Count;
				if ((newCount > 1) || (Nodes.ColorCount[col] == 1 && newCount == 1))
				{
				   Move		move;
				   // MovesArray must have room for every move of the stage; SolverASync sizes it.
				   move	= MovesArray[++MovesCount];
				   if (move == null) {
					  move = new Move(node, col, newCount, nodesList);
					  MovesArray[MovesCount] = move;
				   } else {
					  move.Reset(node, col, newCount, nodesList);
				   }
				   move.IsFinal = isFinalOfColor;
				}
			}
		 }
		 
		}
	};
}
