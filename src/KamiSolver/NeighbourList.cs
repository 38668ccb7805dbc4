using System.Collections.Generic;

namespace KamiSolver
{
   /// <summary>
   /// Neighbours of one node, grouped by colour index. UniqueCounts counts only non-duplicate
   /// nodes, and ID collects neighbour indexes only when built with toCompareDupe.
   /// </summary>
   public class NeighbourList
   {
	  public IDList						ID;
      public List<Node>[]				Colors;
      public int[]						UniqueCounts;
	  private int						_colorsCount;
	  private List<List<Node>[]>		BackupColors;
	  private List<int[]>				BackupUniqueCounts;
	  private bool						_toComepareDupe;

	  public NeighbourList(int n_colorsCount, bool toCompareDupe = false)
	  {
		  _toComepareDupe = toCompareDupe;
		  if (toCompareDupe) {
			  ID = new IDList();
		  }
		  _colorsCount = n_colorsCount;
		  Colors		 = new List<Node>[n_colorsCount];
		  UniqueCounts	 = new int[n_colorsCount];
	  }
	  
	  public List<Node> GetListForColor(int color)
	  {
		 return Colors[color];
	  }	  
	  
	  
	  /// <summary>
	  /// The node's colour must be below the colour count. A node already listed is ignored, so the
	  /// counts stay exact.
	  /// </summary>
	  public void AddNode (Node node)
	  {
	   int				colId   	= node.Color;
	   List<Node>		nodesList 	= Colors[colId];
		  
	   if (nodesList == null) {
		  //new Color, create new List
		  nodesList = new List<Node>();
		  Colors[colId]     = nodesList;
	   }
	   //add only if it's not in the list already...
	   //algorythm assumes that neighbour's list has unique nodes
	   if (nodesList.IndexOf(node) == -1 ) 
	   {
		  if (_toComepareDupe) {
		     ID.AddInt(node.Index);
		  }
		  nodesList.Add(node);
    	   if (!node.isDuplicate) {
			 UniqueCounts[colId]++;
		  }
	   }
	  }
	  
	  /// <summary>
	  /// Removing a node that isn't listed changes nothing.
	  /// </summary>
	  public void RemoveNode (Node node)
	  {
	   int				colId		= node.Color;
	   List<Node>		nodesList 	= Colors[colId];
		  
	   //unlikely?
	   if (nodesList == null) {
		  return;
	   }
	   int foundIndex = nodesList.IndexOf(node);
		  
	   if ( foundIndex != -1 ) 
	   {
		  if (!node.isDuplicate) {
			  UniqueCounts[colId]--;
		  }
		  nodesList.RemoveAt(foundIndex);
	   }
	  }
	  
	  /// <summary>
	  /// After this, no colour slot is null.
	  /// </summary>
	  public void RecountNeighbourColors ()
	  {
	   //reset counters
	   
	   for (int col=0; col<UniqueCounts.Length; col++) {
		  UniqueCounts[col] = 0;
	   }
	   
	   for (int col=0; col<_colorsCount; col++)
	   {
		  if (Colors[col] == null) {
			 Colors[col] = new List<Node>();
		  }
		  var list = Colors[col];
		  for (int i=0; i<list.Count; i++)
		  {
			 if ( !list[i].isDuplicate )
			 {
				UniqueCounts[col]++;
			 }
		  }
	   }
	  }
	  
	  /**
	    How it works:
		When neighbour's are added from some cell,
		first, its colors lists are checked for color.
		If this list does not exists, it is created
		add!
		If this node is not mine (not same as me)
		   and not in the list - then it is added.
	   */
	  public void addNeighboursFrom (Node node ,int excludeColor=-1, Node excludeNode=null)
	  {
	   // Only this list changes; the source node's lists are only read. An excludeColor of -1
	   // excludes no colour.
	   List<Node>[]	colorsSource = node.Neighbours.Colors;
	   
	   int colors = colorsSource.Length;
	   for (int i=0; i<colors; i++)
	   {
		  if (i == excludeColor) {
			 continue;
		  }
		  List<Node> nodesList = colorsSource[i];
		  //if there are no neighbours in this color, then the list is null
		  if (nodesList == null || nodesList.Count == 0) {
			 continue;
		  }
		  var myNodesList = Colors[i];
		  if (myNodesList == null) {
			 myNodesList = new List<Node>();
			 Colors[i]   = myNodesList;
		  }
		  //merge
		  var n = -1; var total=nodesList.Count;
		  while (++n < total)
		  {
			 Node newNode = nodesList[n];
			 if (newNode == excludeNode) {
				continue;
			 }
			 //add only if it's not in the list already...
			 //algorythm assumes that neighbour's list has unique nodes
			 if (!myNodesList.Contains(newNode))
			 {
				if (_toComepareDupe) {
				   ID.AddInt(node.Index);
				}
				myNodesList.Add(newNode);
				if (!newNode.isDuplicate) {
				   UniqueCounts[i]++;
				}
			 }
		  }
	   }
	  }
	  
	  public void RemoveAllFromList(List<Node> list)
	  {
	   var n = -1; var total=list.Count;
	   while (++n < total)
	   {
		  Node remNode = list[n];
		  RemoveNode(remNode);
	   }
	  }
	  
	  /// <summary>
	  /// The arrays are shared, not copied, so later changes through either list show in both.
	  /// </summary>
	  public void AppendAsMove(NeighbourList replacement)
	  {
	   Colors			= replacement.Colors;
	   UniqueCounts   	= replacement.UniqueCounts;
	  }
	  
	  /// <summary>
	  /// Backups form a stack. The lists are copied, but the nodes in them are shared. Each
	  /// RevertBackup restores the latest backup and drops it.
	  /// </summary>
	  public void Backup()
	  {
	   if (BackupColors == null) {
		  BackupColors = new List<List<Node>[]>();
	   }
	   if (BackupUniqueCounts == null) {
		  BackupUniqueCounts = new List<int[]>();
	   }
	   int c;
	   //colors
	   var cLen					 	= Colors.Length;
	   var bkpColorsArr 			= new List<Node>[cLen];
	   
	   for (c = 0; c < cLen; c++)
	   {
		  if (Colors[c] != null) {
			 bkpColorsArr[c] = new List<Node>(Colors[c]);
		  }
	   }
	   //unique counts
	   var uLen					 	= UniqueCounts.Length;
	   var bkpUnqsArr    			= new int[uLen];
	   for (c = 0; c < uLen; c++)
	   {
		  bkpUnqsArr[c] = UniqueCounts[c];
	   }
	   
	   BackupColors.Add(bkpColorsArr);
	   BackupUniqueCounts.Add(bkpUnqsArr);
	  }
	  
	  //Assuming there is at least one backup!
	  public void RevertBackup()
	  {
	   if (BackupColors != null) {
		  Colors		 = BackupColors[BackupColors.Count-1];
		  BackupColors.RemoveAt(BackupColors.Count-1);
	   }
	   if (BackupUniqueCounts != null) {
		  UniqueCounts   = BackupUniqueCounts[BackupUniqueCounts.Count-1];
		  BackupUniqueCounts.RemoveAt(BackupUniqueCounts.Count-1);
	   }
	  }
	  
	  
	  /// <summary>
	  /// Recurses through Node.SetIslandsOnNeighbours, so the depth can reach the number of nodes
	  /// in a group.
	  /// </summary>
	  public void SetIslandsOnNeighbours(int newIsland)
	  {
	   if (Colors == null) {
		  return;
	   }
	   for (int col=0; col<_colorsCount; col++)
	   {
		  var list = Colors[col];
		  if (list != null) {
			 var n = -1; var total = list.Count;
			 while (++n<total)
			 {
				list[n].SetIslandsOnNeighbours(newIsland);
			 }
		  }
	   }
      }	  
   }
   //END OF NEIGHBOUR LIST
}
