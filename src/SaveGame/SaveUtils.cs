/*
 * Small helpers for save code: looking up a saved puzzle by id, and combining two save priorities.
 */
namespace SaveGame {
    public class SaveUtils {
        /// <summary>
        /// Scans the list in order and returns the first entry whose Id equals id, or null when
        /// there is no match or the list is empty.
        /// </summary>
        public static KamiSaveFlatBuffer.PlayedPuzzleFile FindPuzzle(KamiSaveFlatBuffer.KamiSaveFile save, string id) {
            var playedLength = save.PuzzlesPlayedLength;
            for (int i = 0; i < playedLength; i++)
            {
                if(save.GetPuzzlesPlayed(i).Id == id) {
                    return save.GetPuzzlesPlayed(i);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the higher of the two priorities, ranked High, Medium, Low, None. For example,
        /// Max(Low, Medium) is Medium.
        /// </summary>
        public static SaveGame.SaveChangedPriority Max(SaveGame.SaveChangedPriority a, SaveGame.SaveChangedPriority b) {
            if(a == SaveGame.SaveChangedPriority.High || b == SaveGame.SaveChangedPriority.High) return SaveGame.SaveChangedPriority.High;
            if(a == SaveGame.SaveChangedPriority.Medium || b == SaveGame.SaveChangedPriority.Medium) return SaveGame.SaveChangedPriority.Medium;
            if(a == SaveGame.SaveChangedPriority.Low || b == SaveGame.SaveChangedPriority.Low) return SaveGame.SaveChangedPriority.Low;
            return SaveGame.SaveChangedPriority.None;
        }
    }
}
