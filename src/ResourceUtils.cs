/*
 * Loads Palette assets from Resources folders by category and keeps each category's array in a
 * static cache after the first load. When colour-blind mode is on at load time, the folder name
 * gets a "ColourBlind" suffix. Each load also records palette names in a shared hash lookup that
 * name searches depend on. GetPaletteForName searches story, then workshop, then every category,
 * and can fall back to a default.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Linq;

public class ResourceUtils
{
	private const string PALETTES_DIRECTORY = "Palettes/";
	/// <summary>
	/// Category folders are appended to PALETTES_DIRECTORY, for example "Palettes/Story".
	/// </summary>
	private const string STORY_PALETTES_PATH = "Story";
    private const string WORKSHOP_CLASSIC_PALETTES_PATH = "Workshop";
    private const string WORKSHOP_SPECIAL_PALETTES_PATH = "Special";
    private const string AR_PALETTES_PATH = "AR";

	private const string DEFAULT_PALETTE = "Default";
    /// <summary>
    /// A suffix, not a subfolder: colour-blind story palettes load from
    /// "Palettes/StoryColourBlind".
    /// </summary>
    private const string COLOUR_BLIND_PATH = "ColourBlind";

    /// <summary>
    /// Per-category caches, where null means not loaded yet. GetPalettesOfType fills them through a
    /// ref parameter.
    /// </summary>
    private static Palette[] _loadedPalettes = null;
    private static Palette[] _loadedClassicPalettes = null;
    private static Palette[] _loadedSpecialPalettes = null;
    private static Palette[] _loadedARPalettes = null;

    /// <summary>
    /// Maps each loaded palette's Name to its string hash. It is shared across categories and
    /// created on the first load. A name missing from it counts as no match in
    /// GetPaletteGenericForName.
    /// </summary>
    private static Dictionary<string, int> _hashLookup = null;

    public static Palette[] GetPalettes(PaletteType type)
    {
        switch (type)
        {
            case PaletteType.Story:
                return GetAllStoryPalettes();
            case PaletteType.Classic:
                return GetWorkshopClassicPalettes();
            case PaletteType.Special:
                return GetWorkshopSpecialPalettes();
        }

        // Any type no case matches falls back to the story palettes.
        return GetAllStoryPalettes();
    }

    static Palette[] GetAllStoryPalettes()
    {
        return GetPalettesOfType(ref _loadedPalettes, STORY_PALETTES_PATH);
    }

    static Palette[] GetWorkshopClassicPalettes()
    {
        return GetPalettesOfType(ref _loadedClassicPalettes, WORKSHOP_CLASSIC_PALETTES_PATH, false);
    }

    static Palette[] GetWorkshopSpecialPalettes()
    {
        return GetPalettesOfType(ref _loadedSpecialPalettes, WORKSHOP_SPECIAL_PALETTES_PATH, false);
    }

    static Palette[] GetARPalettes()
    {
        return GetPalettesOfType(ref _loadedARPalettes, AR_PALETTES_PATH, false);
    }

    /// <summary>
    /// Loads a category only when its cache is null, so the colour-blind setting is read only on
    /// the first load. After the mode changes, ClearLoadedPalettes must run before a reload picks
    /// the other folder. addDefault appends the "Palettes/Default" asset to the loaded list.
    /// </summary>
    static Palette[] GetPalettesOfType(ref Palette[] paletteHolder, string path, bool addDefault = true)
    {
        if(paletteHolder == null)
        {
            List<Palette> toReturn = new List<Palette>();

            if (AbstractSingleton<SaveLoadManager>.Instance.GetColourBlindMode())
            {
                toReturn = Resources.LoadAll<Palette>(PALETTES_DIRECTORY + path + COLOUR_BLIND_PATH).ToList();
            }
            else
            {
                toReturn = Resources.LoadAll<Palette>(PALETTES_DIRECTORY + path).ToList();
            }

            if(addDefault)
                toReturn.Add(Resources.Load("Palettes/Default") as Palette);


            paletteHolder = toReturn.ToArray();

            if (_hashLookup == null)
                _hashLookup = new Dictionary<string, int>();

            for (int i = 0; i < paletteHolder.Length; i++)
            {
                string uid = paletteHolder[i].Name;
                // The first entry for a name is kept. A later palette with the same name would
                // hash the same anyway.
                if (!_hashLookup.ContainsKey(uid))
                    _hashLookup.Add(uid, uid.GetHashCode());
            }
        }
        return paletteHolder;
    }

    /// <summary>
    /// Each Get call loads its category before searching, so the hash lookup has entries by the
    /// time names are compared. With giveDefault false, an unknown name returns null; workshop
    /// chooses which default is used.
    /// </summary>
    public static Palette GetPaletteForName(string paletteName, bool workshop = false, bool giveDefault = true)
    {
        Palette toReturn = GetStoryPalette(paletteName);
        if(toReturn == null)
        {
            toReturn = GetWorkshopPalette(paletteName);
        }

        if(toReturn == null)
        {
            toReturn = GetAnyPalette(paletteName);
        }

        if(toReturn == null && giveDefault == true)
        {
            toReturn = GetPaletteDefault(workshop);
        }

		return toReturn;
    }

    public static Palette GetWorkshopDefault()
    {
        // Searched in the classic workshop palettes and then the special ones, so this returns
        // null if neither has that name.
        return GetWorkshopPalette("1WDefault");
    }

    public static Palette GetPaletteDefault(bool workshop = false)
    {
        if(workshop)
        {
            return GetWorkshopDefault();
        }

        // If the Default asset is missing, the first story palette is used. With no story palettes
        // either, this returns null.
        Palette toReturn = Resources.Load("Palettes/Default") as Palette;
        if (toReturn == null)
        {
            Palette[] allPals = GetAllStoryPalettes();
            if (allPals != null && allPals.Length > 0)
            {
                toReturn = allPals[0];
            }
        }

        return toReturn;
    }

    /// <summary>
    /// Drops the cached arrays, so the next request reloads from Resources, for example with the
    /// current colour-blind setting.
    /// </summary>
    public static void ClearLoadedPalettes()
    {
        _loadedPalettes = null;
        _loadedClassicPalettes = null;
        _loadedSpecialPalettes = null;
    }

    static Palette GetAnyPalette(string paletteName)
    {
        Palette toReturn = GetPaletteGenericForName(paletteName, GetWorkshopClassicPalettes());
        if (toReturn == null)
        {
            toReturn = GetPaletteGenericForName(paletteName, GetWorkshopSpecialPalettes());
        }
        if (toReturn == null)
        {
            toReturn = GetPaletteGenericForName(paletteName, GetARPalettes());
        }
        if (toReturn == null)
        {
            toReturn = GetPaletteGenericForName(paletteName, GetAllStoryPalettes());
        }

        return toReturn;
    }

    static Palette GetWorkshopPalette(string paletteName)
    {
        Palette toReturn = GetPaletteGenericForName(paletteName, GetWorkshopClassicPalettes());
        if (toReturn == null)
        {
            toReturn = GetPaletteGenericForName(paletteName, GetWorkshopSpecialPalettes());
        }

        return toReturn;
    }

    static Palette GetStoryPalette(string paletteName)
    {
        return GetPaletteGenericForName(paletteName, GetAllStoryPalettes());
    }

    /// <summary>
    /// Matches on string hashes, not on the names themselves, so two names with the same hash would
    /// match each other. A null name, or one never loaded into _hashLookup, returns null without
    /// scanning.
    /// </summary>
    static Palette GetPaletteGenericForName(string paletteName, Palette[] palettes)
    {
        if(paletteName == null || _hashLookup.ContainsKey(paletteName) == false)
        {
            return null;
        }

        int i = -1;
        int c = palettes.Length;
        while(++i < c)
        {
            if(_hashLookup[paletteName] == (palettes[i].Name).GetHashCode())
            {
                return palettes[i];
            }
        }

        return null;
    }
}
