/*
 * Holds the solver's node graph and per-colour region counts, and applies and reverts moves in
 * last-in-first-out order. The constructor marks duplicates before counting, because the unique
 * counts skip duplicate nodes. PerformMove changes only counters and disable flags, never node
 * colours, and UndoMove exactly reverses the newest one, so calls must pair up like a stack.
 */
using System.Collections.Generic;

namespace KamiSolver
{
   public class PuzzleNodes
   {
	  public Node[] Nodes;
	  public int[]  ColorCount;     // how many cells of one color
	  public int[]  UniqueColorCount;  // how many non-duplicate cells of one color
	  public int    ActiveNodeCount;
	  
	  private List<TakenMove>	 		TakenMoves;
	  
	  public PuzzleNodes(Node[] _Nodes, int numColors)
	  {
		 Nodes				= _Nodes;
		 ActiveNodeCount	= Nodes.Length;
		 ColorCount 		= new int[numColors];
		 UniqueColorCount 	= new int[numColors];
		 TakenMoves			= new List<TakenMove>();
		 
		 CheckDuplicates();
		 CountColors();
	  }

	  private void CountColors()
	  {
		 			int n  = -1;
		 			int total = Nodes.Length;
		 while (++n < total)
		 {
			Node node = Nodes[n];
			var color = node.Color;
			++ColorCount[color];
			if (!node.isDuplicate) {
			   ++UniqueColorCount[color];
			}
			//unnecesary? the number can be found in some other manner
			node.Neighbours.RecountNeighbourColors();
		 }
	  }
	  
	  public int ColorsActive()
	  {
		 var count 	= 0;
		 var cnt    = -1;
		 var countC	= ColorCount.Length;
		 while (++cnt < countC) {
			 if (ColorCount[cnt] > 0) {
				 count++;
			 }
		 }
		 return count;
	  }
	  
	  public int ColorsFinal()
	  {
		 var count 	= 0;
		 var cnt    = -1;
		 var countC	= ColorCount.Length;
		 while (++cnt < countC) {
			// A colour with exactly one region can be finished by recolouring that single region.
			if (ColorCount[cnt] == 1) {
			   count++;
			}
		 }
		 return count;
	  }
	  
	  
	  private void CheckDuplicates()
	  {
		 // A node is a duplicate when an earlier node has the same colour and the same neighbour
		 // bitmask; the earliest node of such a group stays unique.
		 for (var i = Nodes.Length-1; i >=0; i--) {
			Node node = Nodes[i];
			if (_FindSameBefore(node, i) != null) {
  			   node.isDuplicate = true;
			   ActiveNodeCount--;
			} else {
			   node.isDuplicate = false;
			}
		 }
	  }
	  
	  //searches from the beginning to except stoppingIndex
	  private Node _FindSameBefore(Node node, int n)
	  {
   		var cnt = -1;
		while (++cnt < n)
		{
		   Node toCompare = Nodes[cnt];
		   //if color and neighbours are equal, they are duplicates
		   if (toCompare.Color == node.Color && toCompare.Neighbours.ID.IsEqualTo(node.Neighbours.ID))
		   {
			  return toCompare;
		   }
		}
		return null;
	  }
	
	  public void PerformMove(Move move)
	  {
		  var TheNodes 				= move.NewNeighbours;
		  var color					= move.TheColor;
		  

		  // The absorbed nodes and the clicked node become one region of this colour. With 5
		  // regions and 3 absorbed, the count becomes 5 + 1 - 3 = 3.
		  var theColorCount			= ColorCount[color]     + 1;
		  var theUniqueColorCount	= UniqueColorCount[color] + 1;
		  int nc = -1; var nLen = TheNodes.Count;
		  while (++nc < nLen)
		  {
			 Node node = TheNodes[nc];
			 theColorCount--;
			 if (!node.isDuplicate) {
				theUniqueColorCount--;
				//unnecesary check, but probably for safety only
				if (node.isDisabled == 0) {
				   ActiveNodeCount--;
				}
			 }
			 node.isDisabled++;
		  }
		  ColorCount[color]			= theColorCount;
		  UniqueColorCount[color]	= theUniqueColorCount;
		 
		  int clickedColor = move.TheNode.Color;
		  // The clicked node leaves its old colour, so that colour loses one region.
		  ColorCount[clickedColor]--;			 
		  UniqueColorCount[clickedColor]--;			 
		  TakenMoves.Add(new TakenMove(move));
	  }
	  
	  public void UndoMove()
	  {
		 // Assumes at least one move has been taken.
		 var moveID				= TakenMoves.Count -1;
		 TakenMove tm 			= TakenMoves[moveID];
		 var move				= tm.TheMove;
		 List<Node> TheNodes= move.NewNeighbours;
		 int color			= move.TheColor;
		  
		 var theColorCount			= ColorCount[color]     - 1;
		 var theUniqueColorCount	= UniqueColorCount[color]   - 1;
		 foreach (Node node in TheNodes)
		 {
			++theColorCount;
			if (!node.isDuplicate) {
			   theUniqueColorCount++;
			   //unnecesary check, but probably for safety only
			   /* this means that the node will be revived, so new combinations must be possible */
			   if (node.isDisabled == 1) {
				ActiveNodeCount++;
			   }
			}
			node.isDisabled--;
		 }
		 ColorCount[color]			= theColorCount;
		 UniqueColorCount[color]	= theUniqueColorCount;
		 
		 tm.Undo();
		 TakenMoves.RemoveAt(moveID);
		 
		 int clickedColor = move.TheNode.Color;
		 ColorCount[clickedColor]++;			 
		 UniqueColorCount[clickedColor]++;			 
	  }
	  
	  public Move[] GetTakenMoves()
	  {
		 int nc    = -1; 
		 int nLen  = TakenMoves.Count;
         Move[] moves = new Move[nLen];
		 while (++nc < nLen) {
			// Each move is copied because stages reuse the move arrays, and Reset would otherwise
			// overwrite the recorded moves.
			moves[nc] = new Move(TakenMoves[nc].TheMove);
		 }
		 return moves;
	  }
   };
}
