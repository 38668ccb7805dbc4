/*
 * Applies a Move to the node graph when the object is created. It recolors the move's node,
 * appends the after-move neighbour lists to that node's list, and in each affected neighbour
 * removes the move's new neighbours and adds the moved node. Every list it touches is backed up
 * first, and Undo reverts those backups and the original color.
 */
using System.Collections.Generic;

namespace KamiSolver
{
    public class TakenMove
    {
        public Move TheMove;
        Node TheNode;
        int StartColor;

        /// <summary>
        /// Holds the neighbour nodes whose lists were backed up and changed. It stays null when the
        /// move touched none.
        /// </summary>
        List<Node> _ModifiedLists;

        public TakenMove(Move _TheMove)
        {
            TheMove = _TheMove;
            TheNode = _TheMove.TheNode;
            StartColor = TheNode.Color;

            NeighbourList AfterMoveNeigbours = _TheMove.GetAfterMoveNeighbours();

            TheNode.Color = _TheMove.TheColor;

            // The backup is taken before the append, so RevertBackup in Undo brings back the list
            // as it was before the move.
            TheNode.Neighbours.Backup();
            TheNode.Neighbours.AppendAsMove(AfterMoveNeigbours);

            List<Node> NewNeighbours = TheMove.NewNeighbours;

            //eliminate dupes from the lists of all nodes
            //affected by the players move
            List<Node>[] colorList = AfterMoveNeigbours.Colors;
            int iz = -1;
            int lz = colorList.Length;
            // Walks each color bucket of the after-move neighbours, skipping buckets that are
            // null.
            while (++iz < lz)
            {
                List<Node> neighbourColor = colorList[iz];
                if (neighbourColor != null)
                {
                    int i = -1;
                    int l = neighbourColor.Count;
                    while (++i < l)
                    {
                        Node neighbour = neighbourColor[i];
                        // Each neighbour's list is backed up before it changes: entries in
                        // NewNeighbours are removed and TheNode is added.
                        neighbour.Neighbours.Backup();
                        neighbour.Neighbours.RemoveAllFromList(NewNeighbours);
                        neighbour.AddNeighbour(TheNode);

                        // The list is created only on the first change, so Undo's null check
                        // covers moves that changed no neighbour.
                        if (_ModifiedLists == null)
                            _ModifiedLists = new List<Node>();

                        _ModifiedLists.Add(neighbour);
                    }
                }
            }
        }

        /// <summary>
        /// Undoes the constructor: it reverts each neighbour list recorded in _ModifiedLists, then
        /// the node's own list, then its color.
        /// </summary>
        public void Undo()
        {
            if (_ModifiedLists != null)
            {
                int j = -1;
                int k = _ModifiedLists.Count;
                while (++j < k)
                {
                    _ModifiedLists[j].Neighbours.RevertBackup();
                }
            }

            TheNode.Neighbours.RevertBackup();
            TheNode.Color = StartColor;
        }
    }
}
