/*
 * Builds a random display name with no spaces. The first word comes from one of three lists and
 * the ending from one of two, with a one-in-three chance of an article in front.
 */
using UnityEngine;

public class UsernameGenerator
{
    private string[] PREFIX;
    private string[] STARTY;
    private string[] STARTYALT;
    private string[] MIDDLE;
    private string[] END;
    private string[] ENDALT;
    
    public UsernameGenerator()
    {
        InitNames();
    }
    
    public string GenerateUsername()
    {
        // Integer Range excludes its max, so 0..3 picks one of three word lists and 0..2 picks one
        // of two ending lists.
        int partOneIndex = UnityEngine.Random.Range(0, 3);
        int endIndex = UnityEngine.Random.Range(0, 2);
        string username = string.Empty;
        // The ending is drawn before the first word, so random values are consumed in a fixed
        // order.
        string ending = GetRandomString(endIndex == 0 ? END : ENDALT);
        if (partOneIndex == 0)
        {
            username = GetRandomString(STARTY);
        }
        else if (partOneIndex == 1)
        {
            username = GetRandomString(MIDDLE);
        }
        else
        {
            username = GetRandomString(STARTYALT);
        }
        username += ending;
        // One chance in three adds a prefix. Half of those use "The"; the rest use "A" or "An",
        // depending on the first letter.
        if (UnityEngine.Random.Range(0, 3) == 0)
        {
            int prefixIndex = UnityEngine.Random.Range(0, 2);
            if (prefixIndex == 0)
            {
                username = PREFIX[0] + username;
            }
            else
            {
                // Only uppercase A, E, I, O and U count as vowels, and every listed word starts
                // with a capital. Example: "Artful" + "Master" gives "AnArtfulMaster"; "Crafty" +
                // "Builder" gives "ACraftyBuilder".
                char firstChar = username[0];
                bool isVowel = (firstChar == 'A' || firstChar == 'I' || firstChar == 'E' || firstChar == 'U' || firstChar == 'O');
                username = (isVowel ? PREFIX[2] : PREFIX[1]) + username;
            }
        }
        return username;
    }
    
    private string GetRandomString(string[] strings)
    {
        // Each entry is equally likely, because the exclusive max makes every index from 0 to
        // Length − 1 reachable.
        return strings[UnityEngine.Random.Range(0, strings.Length)];
    }

    private void InitNames()
    {
        // The order matters: GenerateUsername reads index 0 as "The", 1 as "A" and 2 as "An".
        PREFIX = new string[] {"The", "A", "An"};
        STARTY = new string[] {"Crafty", "Foldy", "Creasy", "Papery", "Artful", "Inventive", "Prolific", "Original", "Pleaty",
                    "Slick", "Keen", "Sharp", "Handy", "Fancy", "Creative", "Harmonious", "Bewildering", "Mindful", "Perplexing",
                    "Subtle", "Amazing", "Exquisite", "Able", "Smooth", "Adept", "Skilful", "Pro", "Fractal", "Genius", "Proficient",
                    "Nifty", "Ace", "Balanced", "Flummoxing", "Geometric"};

        STARTYALT = new string[] {"Fold", "Brilliant", "Daring", "Craft", "Hue", "Palette", "Masterpiece", "Design",
                    "Drawing", "Doodle", "Visual", "Sketch", "Iconic", "Etch"};

        // MIDDLE words are nouns, so a name such as "PuzzleSolver" can also come out as
        // "ThePuzzleSolver".
        MIDDLE = new string[] {"Paper", "Origami", "Puzzle", "Color", "Shape", "Challenge", "Pattern", "Maze", "Picture", "Card",
                        "Artwork", "Art", "Creation", "Decoration", "Motif", "Style", "Mosaic", "Triangle", "Spiral", "Symmetry",
                        "Kaleidoscope"};
        
        END = new string[] {"Master", "Builder", "Guru", "Expert", "Crafter", "Doodler", "Tinkerer", "Voyager", "Scribbler",
                    "Artisan", "Virtuoso", "Inventor", "Designer", "Folder", "Maker", "Natural", "Solver", "Creator", "Architect",
                    "Author", "Artist", "Wizard", "Drawer"};

        // ENDALT is picked half the time, and words there are chosen just as often as those in
        // END.
        ENDALT = new string[] {"Shifter", "Maestro", "Extraordinaire", "Originator", "Producer", "Composer", "Unfolder",
                            "Constructor", "Planner", "Generator", "Innovator", "Framer", "Deviser", "Chooser", "Selector",
                            "Artiste", "Graduate"};
    }
}
