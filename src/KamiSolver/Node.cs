/*
 * Represents one puzzle region for the solver: its colour, its neighbours grouped by colour, an
 * island number for connectivity, and counters that PuzzleNodes updates while moves are tried.
 */
using System.Collections.Generic;

namespace KamiSolver
{

   [System.Serializable]
   public class Node
   {
	  public int					Index;
	  public TileLocation			Location;
	  public int 					Color;
	  
	   //duplicate
	  public bool					isDuplicate;
	  
	  /// <summary>
	  /// Counts how many applied moves have absorbed this node; zero means it is still live.
	  /// </summary>
	  public int					isDisabled;
	  
	  public NeighbourList    		Neighbours;

	  public int					island;

	  public int  					ColorsCount;
	  
	  private List<int>				PrevColor; //for undo
	  private List<NeighbourList>	PrevNeighbours;


	  public Node(int _Index, int _Color, TileLocation _Location)
	  {
		 Index  		 = _Index;
		 Color    	 	 = _Color;
		 Location 	 	 = _Location;
	  }
	  
	  public void Init (int n_colorsCount)
	  {
		 ColorsCount		= n_colorsCount;
		 Neighbours 		= new NeighbourList(ColorsCount, true);
	  }
	  
	  public bool AddNeighbour (Node node)
	  {
		 //no I'm not my own neighbour...
		 if (node != this)
		 {
			Neighbours.AddNode(node);
			return true;
		 }
		 return false;
	  }
	  
	  /// <summary>
	  /// Flood fill: recursion stops at nodes that already hold this island number, so each node is
	  /// entered once per fill.
	  /// </summary>
	  public void SetIslandsOnNeighbours(int newIsland)
	  {
		 if (island != newIsland) {
			island = newIsland;
			Neighbours.SetIslandsOnNeighbours(newIsland);
		 }
	  }
   };
   //END OF NODE
}
