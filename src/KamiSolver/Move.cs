/*
 * Describes one solver move that recolours TheNode to TheColor so it merges with NewNeighbours,
 * plus the type and influence that PuzzleStage sets and SortMoves ranks by.
 */
using System;
using System.Collections.Generic;

namespace KamiSolver
{
   [Serializable]
   public class Move
   {
	  public Node		 	TheNode;
	  public int  			TheColor;
	  public int	    	NewNeighboursCount;
	  public List<Node>		NewNeighbours; 	//shared reference!
	  public float		 	JoinedInfluence;
	  public bool  			IsFinal;
	  public MoveType		TheType;		//final, joining, secondary, normal
	  
	  /// <summary>
	  /// Built lazily by GetAfterMoveNeighbours and set back to null by the constructor and by
	  /// Reset, so a reused Move never returns a list from its previous use.
	  /// </summary>
	  private NeighbourList 	AfterMoveNeighbours;
	  
	  //Usual constructur!
	  public Move(Node _TheNode, int _TheColor, int _NewNeighboursCount, List<Node> _NewNeighbours)
	  {
		  TheNode  				= _TheNode;
		  TheColor 				= _TheColor;
		  NewNeighboursCount 	= _NewNeighboursCount;
		  NewNeighbours		 	= _NewNeighbours;

		  JoinedInfluence		= 0;
		  IsFinal				= false;
		  TheType				= MoveType.Guess;
		  AfterMoveNeighbours	= null;
	  }
	  
	  //Copy Constructor
	  //we'll copy NewNeighbours?
      public Move(Move copy)
	  {
		 TheNode		    = copy.TheNode;
		 TheColor 			= copy.TheColor;
		 NewNeighboursCount = copy.NewNeighboursCount;
		 // The neighbour list is copied so a later Reset of the source cannot change it; the
		 // cached after-move list is not carried over and is rebuilt on demand.
		 NewNeighbours 		= new List<Node>(copy.NewNeighbours);
		 
		 JoinedInfluence	= copy.JoinedInfluence;
		 IsFinal			= copy.IsFinal;
		 TheType			= copy.TheType;
		 
	  }
	  //This is a hack to eliminate new on each move step.
	  public void Reset	(Node _TheNode, int _TheColor, int _NewNeighboursCount, List<Node> _NewNeighbours)
	  {
		  TheNode  				= _TheNode;
		  TheColor 				= _TheColor;
		  NewNeighboursCount 	= _NewNeighboursCount;
		  NewNeighbours		 	= _NewNeighbours;
		  
		  JoinedInfluence		= 0;
		  IsFinal				= false;
		  TheType				= MoveType.Guess;
		  AfterMoveNeighbours	= null;
	  }
	  
	  public NeighbourList GetAfterMoveNeighbours()
	  {
		  if (AfterMoveNeighbours == null)
		  {
			  // This is the union of TheNode's neighbours and those of each absorbed node.
			  // TheColor is left out because it merges into the clicked region, TheNode is left
			  // out as well, and addNeighboursFrom skips repeats.
			  AfterMoveNeighbours = new NeighbourList(TheNode.ColorsCount);
			  AfterMoveNeighbours.addNeighboursFrom(TheNode, excludeColor:TheColor);
			  
			  var n = -1 ; var total = NewNeighbours.Count;
			  while (++n < total)
			  {
				 Node node = NewNeighbours[n];
				 if (node != TheNode) {
					AfterMoveNeighbours.addNeighboursFrom(node, excludeColor:TheColor, excludeNode:TheNode);
				 }
			  }
		  }
		  return AfterMoveNeighbours;
	  }
   };
}
