using System;
using System.Collections.Generic;

namespace KamiSolver
{
   public class SortMoves: IComparer<Move>
   {
	   //singleton!
	   private static SortMoves _inst;
	   /// <summary>
	   /// Created lazily, without locking.
	   /// </summary>
	   public static SortMoves GetInstance()
	   {
		  if (_inst == null)
		  {
			 _inst = new SortMoves();
		  }
		  return _inst;
	   }
	   
	   //implements interface
	   int IComparer<Move>.Compare (Move _objA, Move _objB)
	   {
		  // Joining moves come first, then SecondJoining, then the rest. Within one type, higher
		  // JoinedInfluence comes first.
		  MoveType typeA = _objA.TheType;
		  MoveType typeB = _objB.TheType;
		  
		  //compare on primary criterium - the type? probably
		  if (typeA != typeB)
		  {
			 if (typeA == MoveType.Joining)
			 {
				return -1;
			 }
			 if (typeB == MoveType.Joining)
			 {
				return 1;
			 }
			 if (typeA == MoveType.SecondJoining)
			 {
				return -1;
			 }
			 return 1; //one is guess
		  }
		  
		  //if types are equal, check on influence?
		  var infA = _objA.JoinedInfluence;
		  var infB = _objB.JoinedInfluence;
		  return infB.CompareTo(infA);
	   }
   };
}
