using System;
using System.Collections.Generic;
using UnityEngine;

using KamiModel;

namespace KamiSolver
{
   public class GamePuzzleToNodes
   {
	   // Build the list of nodes, which made of regions, but remove all indirect neighbours...
	   public PuzzleNodes MakeNodes( PuzzleModel p )
	   {
		   // Returns null when the regions form more than one connected group, or when there are
		   // none.
		   List<Region>	theRegions			 = p._regionManager._regions;
		   var count 						 = theRegions.Count;
		   var theVertices				 	 = new Node[count];
		   int numColors					 = 0;   //max num
		   
		   //PASS ONE create nodes from regions
		   for (var i=0; i<count; i++) {
			 Region r			= theRegions[i];
			 // Node indexes start at 1 and colours are shifted down by one. Each region needs at
			 // least one tile.
			 theVertices[i] 	= new Node(i+1, r.Color-1, r.Tiles[0].TileLocation);
			 numColors			= Math.Max(numColors,r.Color);
		   }
		   // Region colours 1..4 give node colours 0..3 and arrays with 5 slots.
		   int realNumColors		= numColors+1;
		   //PASS TWO build neighbours from regions
		   for (var i=0; i<count; i++)
		   {
			theVertices[i].Init(realNumColors);
					
			var reg 		   = theRegions[i];
			var regNeighbours  = reg.Neighbours;
					
			var n = -1; var total=regNeighbours.Count;
			   while (++n < total)
			   {
				 //store region's neighbours as node's neighbours
				 var neighbourIndex = theRegions.IndexOf(regNeighbours[n]);
				 // Every neighbour must be in the region list, otherwise IndexOf gives -1 and the
				 // array access throws.
				 theVertices[i].AddNeighbour(theVertices[neighbourIndex]);
			   }
		   }
		   
		   //set island numbers on all nodes
		   int activeIslandNumber = 0;
		   // Each unvisited node floods its whole connected group with a fresh island number.
		   for (var i=0; i<count; i++)
		   {
			  var node = theVertices[i];
			  if (node.island == 0)
			  {
				 ++activeIslandNumber;
				 node.SetIslandsOnNeighbours(activeIslandNumber);
			  }
		   }
		   
		   Debug.Log("puzzle islands: " + activeIslandNumber);
		   if (activeIslandNumber == 1) {
			  return new PuzzleNodes(theVertices, realNumColors);
		   }
		   else
		   {
			  return null;
		   }
	   }
	   
   }
}
