/*
 * Converts the game's save state to and from a FlatBuffers byte array. GetFlatBufferFromState
 * first builds one table per played puzzle, then a vector of their offsets, then the root table
 * holding that vector, the hint counters and the tutorial flags. It finishes the buffer with the
 * schema's file identifier. ConvertFlatbufferIntoState checks that identifier before reading the
 * root and copies every field into a fresh KamiSaveState. PlayedPuzzleState declares each puzzle's
 * saved variables, with a merge rule and a save priority for each.
 */
using UnityEngine;

public sealed class Kami2Save : SaveGame.BaseSaveGameManager<KamiSaving.KamiSaveState> {
    protected override byte[] GetFlatBufferFromState() {
        // An initial capacity of 1 is enough, because the FlatBuffers builder grows its buffer as
        // data is added.
        var builder = new FlatBuffers.FlatBufferBuilder(1);
            var puzzlesList = _state.Puzzles;
            var puzzleCount = puzzlesList.Count;
            // FlatBuffers cannot build tables inside one another, so each puzzle table is finished
            // first and its offset kept here for the vector.
            var puzzlesVector = new FlatBuffers.Offset<KamiSaveFlatBuffer.PlayedPuzzleFile>[puzzleCount];
        for (int i = 0; i < puzzleCount; i++) {
            var p = puzzlesList[i];
            // The id string is created before StartPlayedPuzzleFile because a string cannot be
            // created while a table is open.
            var puzzleOffset = builder.CreateString(p.id.Get());
            KamiSaveFlatBuffer.PlayedPuzzleFile.StartPlayedPuzzleFile(builder);

            KamiSaveFlatBuffer.PlayedPuzzleFile.AddId(builder, puzzleOffset);
            // The value is clamped to 32767 so that Convert.ToInt16 does not throw
            // OverflowException. For example, complete's start value of 99999 is stored as 32767.
            KamiSaveFlatBuffer.PlayedPuzzleFile.AddHintsUsed(builder, System.Convert.ToInt16(Mathf.Min(p.hintsUsed.Get(), 32767)));
            KamiSaveFlatBuffer.PlayedPuzzleFile.AddComplete(builder, System.Convert.ToInt16(Mathf.Min(p.complete.Get(), 32767)));
                KamiSaveFlatBuffer.PlayedPuzzleFile.AddCompleteAsDaily(builder, System.Convert.ToInt16(Mathf.Min(p.completeAsDaily.Get(), 32767)));
                KamiSaveFlatBuffer.PlayedPuzzleFile.AddPlaycount(builder, p.playCount.Get());
                // Convert.ToSByte turns true into 1 and false into 0.
                KamiSaveFlatBuffer.PlayedPuzzleFile.AddIsFavourite(builder, System.Convert.ToSByte(p.isFavourite.Get()));
                // The favourite flag's change time is stored as DateTime ticks, and the loader
                // turns it back into a DateTime.
                KamiSaveFlatBuffer.PlayedPuzzleFile.AddIsFavouriteDate(builder, p.isFavourite.GetTimeChanged().Ticks);

            var offset = KamiSaveFlatBuffer.PlayedPuzzleFile.EndPlayedPuzzleFile(builder);
            puzzlesVector[i] = offset;
        }

        // The vector is also built before the root table is started, for the same reason as the
        // strings.
        var listOffset = KamiSaveFlatBuffer.KamiSaveFile.CreatePuzzlesPlayedVector(builder, puzzlesVector);

        // Declare data to save
        KamiSaveFlatBuffer.KamiSaveFile.StartKamiSaveFile(builder);
        KamiSaveFlatBuffer.KamiSaveFile.AddPuzzlesPlayed(builder, listOffset);
            KamiSaveFlatBuffer.KamiSaveFile.AddHintsUsed(builder, _state.HintsUsed.Get());
            KamiSaveFlatBuffer.KamiSaveFile.AddHintsBought(builder, _state.HintsBought.Get());
            KamiSaveFlatBuffer.KamiSaveFile.AddTutorialSeen1(builder, System.Convert.ToSByte(_state.TutorialSeen1.Get()));
            KamiSaveFlatBuffer.KamiSaveFile.AddTutorialSeen2(builder, System.Convert.ToSByte(_state.TutorialSeen2.Get()));
        var doneAdded = KamiSaveFlatBuffer.KamiSaveFile.EndKamiSaveFile(builder);

        // Finishing writes the root offset and the file identifier, which
        // KamiSaveFileBufferHasIdentifier checks on load.
        KamiSaveFlatBuffer.KamiSaveFile.FinishKamiSaveFileBuffer(builder, doneAdded);

        // The builder writes from the end of its buffer backwards, so the data starts at Position
        // and is Offset bytes long. ToArray copies only that span.
        var output = new System.IO.MemoryStream(builder.DataBuffer.Data, builder.DataBuffer.Position, builder.Offset);
        return output.ToArray();
    }

    protected override KamiSaving.KamiSaveState ConvertFlatbufferIntoState(byte[] byteArray) {
        // A null array, or one of two bytes or fewer, returns null instead of a state.
        if (byteArray == null || byteArray.Length <= 2) return null;

        // Turn the data into a readable form
        var buf = new FlatBuffers.ByteBuffer(byteArray);

        // First check data is actually there
        if (!KamiSaveFlatBuffer.KamiSaveFile.KamiSaveFileBufferHasIdentifier(buf)) {
            Debug.Log("Identifier test failed, you sure the identifier is identical to the generated schema's one?");
            return null;
        }

        var newState = new KamiSaving.KamiSaveState();

        var save = KamiSaveFlatBuffer.KamiSaveFile.GetRootAsKamiSaveFile(buf);

        Debug.Log("Loaded data");
        // Extract the values out
        newState.HintsBought.ForceAvoidingTimestamp(save.HintsBought);
        newState.HintsUsed.ForceAvoidingTimestamp(save.HintsUsed);
        // The flags are stored as sbyte values, and any positive value reads as true.
        newState.TutorialSeen1.ForceAvoidingTimestamp(save.TutorialSeen1 > 0);
        newState.TutorialSeen2.ForceAvoidingTimestamp(save.TutorialSeen2 > 0);

        // Each saved puzzle is added again by id. isFavourite is the only value restored with a
        // timestamp, because it is the only one saved with one.
        for (int i = 0; i < save.PuzzlesPlayedLength; i++)
        {
                var player = save.GetPuzzlesPlayed(i);
                var newPlayer = newState.AddPuzzle(player.Id);
                newPlayer.hintsUsed.ForceAvoidingTimestamp(player.HintsUsed);
                newPlayer.complete.ForceAvoidingTimestamp(player.Complete);
                newPlayer.completeAsDaily.ForceAvoidingTimestamp(player.CompleteAsDaily);
                newPlayer.playCount.ForceAvoidingTimestamp(player.Playcount);
                newPlayer.isFavourite.ForceIncludingTimestamp(player.IsFavourite > 0, new System.DateTime(player.IsFavouriteDate));
        }

        return newState;
    }
}
namespace KamiSaving {
    public sealed class PlayedPuzzleState : SaveGame.BaseStateObj<PlayedPuzzleState> {
        public SaveGame.StateVarString id;
        public SaveGame.StateVarInt hintsUsed;
        public SaveGame.StateVarInt complete;
        public SaveGame.StateVarInt completeAsDaily;
        public SaveGame.StateVarInt playCount;
        public SaveGame.StateVarBool isFavourite;

        public PlayedPuzzleState(string name) : base(name) {
            this.id = this.CreateString("id", SaveGame.VarMergeType.MostRecent, SaveGame.SaveChangedPriority.High, name);
            this.hintsUsed = this.CreateInt("hu", SaveGame.VarMergeType.Highest, SaveGame.SaveChangedPriority.High, 0);
            // The start value of 99999 is merged with Lowest, so any smaller value recorded
            // elsewhere wins.
            this.complete = this.CreateInt("cmp", SaveGame.VarMergeType.Lowest, SaveGame.SaveChangedPriority.Medium, 99999);
            this.completeAsDaily = this.CreateInt("cmpdy", SaveGame.VarMergeType.Lowest, SaveGame.SaveChangedPriority.Medium, 99999);
            this.playCount = this.CreateInt("pc", SaveGame.VarMergeType.Highest, SaveGame.SaveChangedPriority.Low, 0);
            this.isFavourite = this.CreateBool("fv", SaveGame.VarMergeType.MostRecent, SaveGame.SaveChangedPriority.Medium, false);
        }
    }
}
