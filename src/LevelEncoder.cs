/*
 * Turns a LevelInfo into a '|'-separated text record and back again. Encode finds the bounding box
 * of the tile coordinates and writes two characters per cell: one for side 0 and one for the other
 * side, each holding the color digit or '0' for empty. It run-length compresses that block and
 * adds a move list written as character index plus color letter. Decode checks the fields, fills
 * the optional ones, and passes the block to _ProcessCompressedData, which expands it and rebuilds
 * tiles and ordered moves. The path helpers map level GUIDs to .puz file paths.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public static class LevelEncoder
{
    /// <summary>
    /// Carries the tile and move lists that _ProcessCompressedData rebuilds for Decode.
    /// </summary>
    struct DecodedLevelInfo
    {
        public List<TileInfo> Tiles;
        public List<TakenMove> Moves;
    }

    #region Version 01

	/* 
	   VERSION SPEC
	   
	   version; palette; left position; low position; encoded data width; uncompressed length; encoded; move count; user guid; star count; move sequence
    */

    public static string Encode(LevelInfo levelInfo)
    {
        // The version tag "01" is what Decode looks for in field 0.
        string dataString = "01";
        dataString += '|';

        dataString += levelInfo.Palette;
        dataString += '|';

        // The bounds start at the opposite extremes, so the first tile sets all four of them.
        int Left = int.MaxValue;
        int Low = int.MaxValue;
        int Right = int.MinValue;
        int High = int.MinValue;

        // Keyed by move index, so the moves string can be written in play order whatever the tile
        // order is.
        Dictionary<int, string> movesLookup = new Dictionary<int, string>(); 

        List<TileInfo> tiles = levelInfo.Tiles;
        int i = -1;
        int leni = tiles.Count;
        TileLocation curTile;
        while(++i < leni)
        {
            curTile = tiles[i].Location;
            if (curTile.X < Left)
                Left = curTile.X;
            if (curTile.X > Right)
                Right = curTile.X;
            if (curTile.Y < Low)
                Low = curTile.Y;
            if (curTile.Y > High)
                High = curTile.Y;
        }

        // Example: tiles spanning X 2..4 and Y 5..6 give width 3 and height 2, so area 6 and 12
        // characters, two per cell.
        int EncodedWidth = Right - Left + 1;
        int EncodedHeight = High - Low + 1;
        int LevelArea = EncodedWidth * EncodedHeight;
        int TotalSides = LevelArea * 2;

        char[] encodedData = new char[TotalSides];

        // A color is stored as the character '0' + color, so color 3 becomes '3'. The '0'
        // characters filled in below mark empty sides.
        int zeroOffset = Convert.ToInt32('0');

        i = -1;
        while(++i < TotalSides) { encodedData[i] = '0'; }

        i = -1;
        while(++i < leni)
        {
            TileInfo curInfo = tiles[i];
            curTile = curInfo.Location;

            // Example: with Left 2, Low 5 and width 3, tile (3,6) has index 1 + 1*3 = 4. Side 0
            // goes to character 8 and any other side to character 9.
            int tileIndex = (curTile.X - Left) + (curTile.Y - Low) * EncodedWidth;
            int outputIndex = curTile.Side == 0 ? tileIndex * 2 : tileIndex * 2 + 1;

            encodedData[outputIndex] = Convert.ToChar(zeroOffset + curInfo.Color);

            if (levelInfo.Moves != null)
            {
                for (int curMoveIndex = 0; curMoveIndex < levelInfo.Moves.Count; ++curMoveIndex)
                {
                    if (TilesEqual(levelInfo.Moves[curMoveIndex].Location, curTile))
                    {
                        // The move entry is the uncompressed character index followed by the move
                        // color as a letter. Decode parses the same index back out of the expanded
                        // data.
                        movesLookup.Add(curMoveIndex, outputIndex.ToString() + StringUtils.IntToLetter(levelInfo.Moves[curMoveIndex].Color).ToString() );
                    }
                }
            }
        }

        string movesString = string.Empty;
        // Keys are read as 0 to Count-1. If a move matched no tile, a later key lies outside that
        // range and the indexer throws KeyNotFoundException.
        for (int iMove = 0; iMove < movesLookup.Count; iMove++)
        {
            movesString += movesLookup[iMove];
        }

        dataString += Left;
        dataString += '|';

        dataString += Low;
        dataString += '|';

        dataString += EncodedWidth;
        dataString += '|';

        // This is the uncompressed length, two characters per cell. Decode needs it to size the
        // expanded buffer and to bound the input.
        dataString += encodedData.Length.ToString();
        dataString += '|';

        dataString += new string(CompressPuzzleChars(encodedData));
        dataString += '|';

        dataString += levelInfo.MoveCount;
        dataString += '|';

        dataString += levelInfo.UserGUID;
        dataString += '|';

        dataString += levelInfo.NumStars;
        dataString += '|';

        dataString += movesString;

        return dataString;
    }

    /// <summary>
    /// Returns false for null arguments, for a field 0 without "01", or for fewer than 7 fields.
    /// Fields 7 to 10 are optional and get defaults. A non-numeric number field makes
    /// Convert.ToInt32 throw FormatException instead of returning false.
    /// </summary>
    public static bool Decode(string levelString, LevelInfo levelInfo)
    {
        if (levelString == null || levelInfo == null)
        {
            return false;
        }

        string[] brokenString = levelString.Split('|');

        if (brokenString.Length < 1)
        {
            return false;
        }

        // Uses Contains, not equality, so any field 0 with "01" inside it passes the version
        // check.
        if(brokenString[0].Contains("01") == false || brokenString.Length < 7)
        {
            return false;
        }

        levelInfo.Palette = brokenString[1];

        if(brokenString.Length >= 8)
        {
            levelInfo.MoveCount = Convert.ToInt32(brokenString[7]);
        }else{
            levelInfo.MoveCount = 0; 
        }

        if (brokenString.Length >= 9)
        {
            levelInfo.UserGUID = brokenString[8];
        }
        else
        {
            levelInfo.UserGUID = null;
        }

        if (brokenString.Length >= 10)
        {
            levelInfo.NumStars = Convert.ToInt32(brokenString[9]);
        }
        else
        {
            levelInfo.NumStars = 0;
        }

        int LeftPos = Convert.ToInt32(brokenString[2]);
        int LowPos = Convert.ToInt32(brokenString[3]);
        int Width = Convert.ToInt32(brokenString[4]);
        int Length = Convert.ToInt32(brokenString[5]);
        char[] compressedLevelData = brokenString[6].ToCharArray();

        //a single compressed char never expands to more than 99 chars (the longest run the encoder writes)
        if (Width <= 0 || Length < 0 || (long)Length > (long)compressedLevelData.Length * 99)
        {
            return false;
        }

        string movesString = string.Empty;
        if(brokenString.Length >= 11)
            movesString = brokenString[10];

        // Field 10 holds the encoded moves. When it is absent, the empty string yields no moves.
        DecodedLevelInfo decodedInfo = _ProcessCompressedData(compressedLevelData, Length, Width, LeftPos, LowPos, movesString);

        levelInfo.Tiles = decodedInfo.Tiles;
        levelInfo.Moves = decodedInfo.Moves;

        return true;
    }

    static DecodedLevelInfo _ProcessCompressedData(char[] compressedData, int uncompressedLength, int width, int lowestX, int lowestY, string compressedMoves)
    {
        DecodedLevelInfo toReturn = new DecodedLevelInfo();

        List<TileInfo> tiles = new List<TileInfo>();
        Dictionary<int, TakenMove> movesLookup = new Dictionary<int, TakenMove>();

        // Expanding first means index i below is the same character index the moves string refers
        // to.
        char[] data = UncompressPuzzleChars(compressedData, uncompressedLength);

        List<IntVector2> moveList = SplitEncodedMoves(compressedMoves);

        int zChar = Convert.ToInt32('0');

        int i = -1;

        char theChar;

        int val = 0;

        while(++i < uncompressedLength)
        {
            theChar = data[i];
            // Slots the decompressor never wrote stay '\0' and are skipped. The val check then
            // skips '0', which marks an empty side.
            if(theChar != 0)
            {
                val = Convert.ToInt32(theChar) - zChar;
                if (val > 0)
                {
                    // Reverses Encode. Example: i = 9 gives isUpper 1 and encodedIndex 4; with
                    // width 3, Left 2 and Low 5, that is row 6, column 3.
                    int isUpper = i % 2;
                    int encodedIndex = (i - isUpper) / 2;

                    int row = Mathf.FloorToInt(encodedIndex / width) + lowestY;
                    int col = (encodedIndex % width) + lowestX;

                    tiles.Add(new TileInfo(col, row, isUpper, val));

                    for (int iMove = 0; iMove < moveList.Count; iMove++)
                    {
                        if(moveList[iMove].x == i)
                        {
                            // The move is keyed by its position in the moves string, so
                            // GetOrderedMoves can put play order back.
                            movesLookup.Add(iMove, new TakenMove(col, row, isUpper, moveList[iMove].y));
                        }
                    }
                }
            }
        }

        toReturn.Tiles = tiles;
        toReturn.Moves = GetOrderedMoves(movesLookup);

        return toReturn;
    }

    //This converts from a string in the format of (numeric)(alpha)(numeric)(alpha) repeated
    //to a list of IntVector2s that are in playing order from first to last
    static List<IntVector2> SplitEncodedMoves(string encodedMoves)
    {
        List<IntVector2> toReturn = new List<IntVector2>();

        int i = 0;
        int prevCharIndex = 0;
        for (; i < encodedMoves.Length; i++)
        {
            // A non-digit ends a move: the digits before it are the character index and the letter
            // is the color. For example, "12c5a" gives (12, c) and (5, a) after LetterToInt.
            // Trailing digits with no letter are dropped, and an empty string gives an empty list.
            if (Char.IsNumber(encodedMoves[i]) == false)
            {
                toReturn.Add(new IntVector2(int.Parse(encodedMoves.Substring(prevCharIndex, i - prevCharIndex)), StringUtils.LetterToInt(encodedMoves[i])));
                prevCharIndex = i + 1;
            }
        }

        return toReturn;
    }

    /// <summary>
    /// Run-length encoding. Runs of 1 or 2 are copied as they are, runs of 3 to 27 become the
    /// character plus a letter 'a' to 'y', and runs of 28 to 99 become the character, 'X' and two
    /// digits. No run's output is longer than the run itself, so a buffer the size of the input is
    /// always large enough.
    /// </summary>
    public static char[] CompressPuzzleChars(char[] input)
    {
        int zeroIndex = Convert.ToInt32('0');
        int aIndex = Convert.ToInt32('a');

        int i = -1;
        int Length = input.Length;

        int compressedCount = 0;
        int count = 0;

        char[] compressedData = new char[Length];

        // The first pass of the loop calls _AppendCompressed with count 0, which writes nothing.
        char currentChar = '?';
        char lastChar = '?';

        while (++i < Length)
        {
            currentChar = input[i];
            // Runs are capped at 99 because the long form stores the length as two decimal digits.
            // A run of 150 is written as a run of 99 followed by a run of 51.
            if (currentChar == lastChar && count < 99)
            {
                //count adjacent chars
                count++;
            }
            else
            {
                //output the previous result
                _AppendCompressed(ref zeroIndex, ref aIndex, ref lastChar, ref count, ref compressedData, ref compressedCount);

                count = 1;
                lastChar = currentChar;
            }
        }

        //when finished, output the last result
        _AppendCompressed(ref zeroIndex, ref aIndex, ref lastChar, ref count, ref compressedData, ref compressedCount);

        //we now know exactly how many chars we used in the output, copy it to a new buffer and return it
        char[] toReturn = new char[compressedCount];

        Array.Copy(compressedData, toReturn, compressedCount);

        return toReturn;

    }

    /// <summary>
    /// Writes one finished run to compressed at position length and advances length. The count is
    /// used up by the loop for short runs.
    /// </summary>
    static void _AppendCompressed(ref int zeroIndex, ref int aIndex, ref char last, ref int count, ref char[] compressed, ref int length)
    {
        //if we have 1 or 2 of the char, just repeat it
        if (count <= 2)
        {
            while (count-- > 0)
            {
                compressed[length++] = last;
            }
        }

        //if we have a run of 3 to 27 chars, we will output the char followed by 'a' to 'y'
        //on a decode, the 'a' - 'y' is substituted with 3 - 27 chars
        else if (count < 28)
        {
            compressed[length++] = last;

            // Example: five '0' characters give count 5, so '0' is followed by 'a' + 2, that is
            // "0c".
            compressed[length++] = Convert.ToChar(aIndex + (count - 3));
        }

        //if we have 28 or more we need to use the full encoding, it takes
        //one char to mark that we are going to perform a large run of chars, followed by 2 chars of run length
        else
        {
            // Example: count 45 gives tens 4 and ones 5, so the output is "0X45".
            int tens = Mathf.FloorToInt(count * 0.1f);
            int ones = count - (tens * 10);

            compressed[length++] = last;

            compressed[length++] = 'X';

            compressed[length++] = Convert.ToChar(zeroIndex + tens);

            compressed[length++] = Convert.ToChar(zeroIndex + ones);
        }
    }

    /// <summary>
    /// Reverses CompressPuzzleChars by holding each literal in last until the next character shows
    /// whether it starts a run. A letter writes letter - 'a' + 3 copies of the held character, and
    /// the held character is not written separately, so "0c" gives exactly five zeros. Output stops
    /// at uncompressedLength, and any slots left unwritten stay '\0'.
    /// </summary>
    public static char[] UncompressPuzzleChars(char[] input, int uncompressedLength)
    {
        int aChar = Convert.ToInt32('a');
        int zeroChar = Convert.ToInt32('0');

        char[] outData = new char[uncompressedLength];

        int i = -1;
        int Length = input.Length;
        int outIndex = 0;

        char last = '\0';
        char current = '?';
        // status 0 reads normally, 2 expects the tens digit after 'X', and 1 expects the ones
        // digit.
        int status = 0;

        int digit1 = 0;
        int digit2 = 0;

        while (++i < Length)
        {
            current = input[i];
            if (status == 0)
            {
                if (current >= 'a' && current <= 'z')
                {
                    int repeat = Convert.ToInt32(current) - aChar + 3;
                    while (repeat-- > 0 && outIndex < uncompressedLength)
                    {
                        outData[outIndex++] = last;
                    }

                    // Clearing last keeps the next literal from writing the finished run's
                    // character again.
                    last = '\0';
                }

                //X means we use large run encoding
                else if (current == 'X')
                {
                    status = 2;
                }
                else
                {
                    // A new literal means the held one appeared only once, so it is written out
                    // now.
                    if (last != 0 && outIndex < uncompressedLength)
                    {
                        outData[outIndex++] = last;
                    }
                    last = current;
                }
            }
            else if (status == 2)
            {
                digit1 = Convert.ToInt32(current) - zeroChar;
                status = 1;
            }
            else if (status == 1)
            {
                digit2 = Convert.ToInt32(current) - zeroChar;
                int repeat = (digit1 * 10) + digit2;
                while (repeat-- > 0 && outIndex < uncompressedLength)
                {
                    outData[outIndex++] = last;
                }
                status = 0;
                last = '\0';
            }
        }

        //if final char was unchecked, we need to tidy up
        if (last != 0 && outIndex < uncompressedLength)
        { 
            // The last held literal has no following character to flush it, so it is written here.
            outData[outIndex++] = last;
        }

        return outData;
    }


    #endregion

    /// <summary>
    /// Returns the file name without its extension; for example, "dir/sub/level.puz" gives "level".
    /// With no slash the start is 0. With no '.' after the last slash, the length is negative and
    /// Substring throws ArgumentOutOfRangeException.
    /// </summary>
    public static string PathToGUID(string path)
    {
        int slashIndex = path.LastIndexOfAny(new char[] { '/', '\\' })+1;
        int extensionIndex = path.LastIndexOf('.');

        return path.Substring(slashIndex, extensionIndex - slashIndex);
    }

    public static string GUIDToUserPath(string guid)
    {
        return Application.persistentDataPath + SaveLoadManager.USER_LEVELS_SAVE_PATH + guid + ".puz";
    }

    public static string GUIDToAdminEditPath(string guid)
    {
        return Application.persistentDataPath + "/" + guid + ".puz";
    }

    public static string GUIDToLocalPath(string guid, string directoryPath)
    {
        // directoryPath is joined directly to the GUID, so it must already end with a separator.
        return directoryPath + guid + ".puz";
    }

    /// <summary>
    /// Gives the same result as TileLocation.Equals: all of X, Y and Side must match.
    /// </summary>
    static bool TilesEqual(TileLocation a, TileLocation b)
    {
        return (a.X == b.X && a.Y == b.Y && a.Side == b.Side);
    }

    /// <summary>
    /// Reads keys 0 to Count-1 in order, so the dictionary needs consecutive keys from 0, or the
    /// indexer throws.
    /// </summary>
    static List<TakenMove> GetOrderedMoves(Dictionary<int, TakenMove> movesLookup)
    {
        List<TakenMove> toReturn = new List<TakenMove>();

        for (int iMove = 0; iMove < movesLookup.Count; iMove++)
        {
            toReturn.Add(movesLookup[iMove]);
        }


        return toReturn;
    }

}
