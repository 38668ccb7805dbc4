using System.Collections.Generic;
using System.Text;
using SaveGame;

namespace KamiSaving
{
    /// <summary>
    /// The synced save: hint totals, two tutorial flags and one PlayedPuzzleState per puzzle id.
    /// A change inside any puzzle is reported as a change of this state.
    /// </summary>
    public sealed class KamiSaveState : BaseStateObj<KamiSaveState>
    {
        public StateVarInt HintsUsed;
        public StateVarInt HintsBought;
        public StateVarBool TutorialSeen1;
        public StateVarBool TutorialSeen2;

        public readonly List<PlayedPuzzleState> Puzzles = new List<PlayedPuzzleState>();
        private readonly Dictionary<string, PlayedPuzzleState> _puzzlesById = new Dictionary<string, PlayedPuzzleState>();

        public KamiSaveState() : base("KamiSave")
        {
            HintsUsed = CreateInt("hu", VarMergeType.Highest, SaveChangedPriority.High, 0);
            HintsBought = CreateInt("hb", VarMergeType.Highest, SaveChangedPriority.High, 0);
            TutorialSeen1 = CreateBool("ts1", VarMergeType.Highest, SaveChangedPriority.Medium, false);
            TutorialSeen2 = CreateBool("ts2", VarMergeType.Highest, SaveChangedPriority.Medium, false);
        }

        /// <summary>
        /// Null when no puzzle with this id has been played.
        /// </summary>
        public PlayedPuzzleState GetPuzzle(string id)
        {
            PlayedPuzzleState puzzle;
            if (id != null && _puzzlesById.TryGetValue(id, out puzzle))
            {
                return puzzle;
            }
            return null;
        }

        /// <summary>
        /// The puzzle's state, created with default values when the id is new; null for a null id.
        /// </summary>
        public PlayedPuzzleState AddPuzzle(string id)
        {
            PlayedPuzzleState puzzle = GetPuzzle(id);
            if (puzzle == null && id != null)
            {
                puzzle = new PlayedPuzzleState(id);
                puzzle.EventStateChange += HandlePuzzleChanged;
                Puzzles.Add(puzzle);
                _puzzlesById[id] = puzzle;
            }
            return puzzle;
        }

        private void HandlePuzzleChanged(BaseStateObj puzzle, SaveChangedPriority priority)
        {
            RaiseStateChange(priority);
        }

        public override SaveChangedPriority ContentPriority()
        {
            SaveChangedPriority priority = base.ContentPriority();
            for (int i = 0; i < Puzzles.Count; i++)
            {
                priority = SaveUtils.Max(priority, Puzzles[i].ContentPriority());
            }
            return priority;
        }

        /// <summary>
        /// Puzzles only one side knows are added to this side and merged from the other's copy;
        /// puzzles only this side knows are content the other side lacks.
        /// </summary>
        protected override StateMergeResult MergeWith(KamiSaveState other)
        {
            StateMergeResult result = MergeVars(other);
            for (int i = 0; i < other.Puzzles.Count; i++)
            {
                PlayedPuzzleState theirs = other.Puzzles[i];
                if (theirs.id.Get() == null)
                {
                    continue;
                }
                result.Add(PlayedPuzzleState.MergeTwoWay(AddPuzzle(theirs.id.Get()), theirs));
            }
            for (int i = 0; i < Puzzles.Count; i++)
            {
                if (other.GetPuzzle(Puzzles[i].id.Get()) == null)
                {
                    result.ChangesToB = SaveUtils.Max(result.ChangesToB, Puzzles[i].ContentPriority());
                }
            }
            return result;
        }

        public override void Destroy()
        {
            for (int i = 0; i < Puzzles.Count; i++)
            {
                Puzzles[i].EventStateChange -= HandlePuzzleChanged;
                Puzzles[i].Destroy();
            }
            Puzzles.Clear();
            _puzzlesById.Clear();
            base.Destroy();
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder(base.ToString());
            text.Append(" puzzles ").Append(Puzzles.Count);
            for (int i = 0; i < Puzzles.Count; i++)
            {
                text.Append("\n  ").Append(Puzzles[i].ToString());
            }
            return text.ToString();
        }
    }
}
