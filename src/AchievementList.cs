/*
 * Holds a fixed catalogue of achievement entries, nine in each of four groups, each created once
 * as a public static field with a display name and a lowercase local ID. Callers reach entries
 * three ways. GetAchievementForPage picks one by page and 1-based number through explicit
 * switches. GetAchievements gathers every public static field by reflection into a private cached
 * array on its first call. GetAchievementWithName searches that cached array by display name.
 * Because of the reflection scan, any public static field added to this class becomes part of the
 * catalogue.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Reflection;
using AchievementM;

public class AchievementList {
    /// <summary>
    /// Lazily filled cache for GetAchievements; it stays null until the first call, and being
    /// private it is never picked up by the public-static field scan.
    /// </summary>
    private static AchievementM.AchievementInfoEntry[] _achievements;

    /// <summary>
    /// Every public static field here must hold an AchievementInfoEntry, because GetAchievements
    /// casts each one and a field of another type would make that cast throw. The local ID is the
    /// key AchievementManager tracks progress under.
    /// </summary>
    public static AchievementM.AchievementInfoEntry STORY1 = new AchievementM.AchievementInfoEntry(
        "Story 1",
        "story1"
        );
    public static AchievementM.AchievementInfoEntry STORY2 = new AchievementM.AchievementInfoEntry(
        "Story 2",
        "story2"
        );
    public static AchievementM.AchievementInfoEntry STORY3 = new AchievementM.AchievementInfoEntry(
        "Story 3",
        "story3"
        );
    public static AchievementM.AchievementInfoEntry STORY4 = new AchievementM.AchievementInfoEntry(
        "Story 4",
        "story4"
        );
    public static AchievementM.AchievementInfoEntry STORY5 = new AchievementM.AchievementInfoEntry(
        "Story 5",
        "story5"
        );
    public static AchievementM.AchievementInfoEntry STORY6 = new AchievementM.AchievementInfoEntry(
        "Story 6",
        "story6"
        );
    public static AchievementM.AchievementInfoEntry STORY7 = new AchievementM.AchievementInfoEntry(
        "Story 7",
        "story7"
        );
    public static AchievementM.AchievementInfoEntry STORY8 = new AchievementM.AchievementInfoEntry(
        "Story 8",
        "story8"
        );
    public static AchievementM.AchievementInfoEntry STORY9 = new AchievementM.AchievementInfoEntry(
        "Story 9",
        "story9"
        );

    /// <summary>
    /// Daily group; GetAchievementForPage returns these for RankPage.Daily with numbers 1 to 9.
    /// </summary>
    public static AchievementM.AchievementInfoEntry DAILY1 = new AchievementM.AchievementInfoEntry(
        "Daily 1",
        "daily1"
        );
    public static AchievementM.AchievementInfoEntry DAILY2 = new AchievementM.AchievementInfoEntry(
        "Daily 2",
        "daily2"
        );
    public static AchievementM.AchievementInfoEntry DAILY3 = new AchievementM.AchievementInfoEntry(
        "Daily 3",
        "daily3"
        );
    public static AchievementM.AchievementInfoEntry DAILY4 = new AchievementM.AchievementInfoEntry(
        "Daily 4",
        "daily4"
        );
    public static AchievementM.AchievementInfoEntry DAILY5 = new AchievementM.AchievementInfoEntry(
        "Daily 5",
        "daily5"
        );
    public static AchievementM.AchievementInfoEntry DAILY6 = new AchievementM.AchievementInfoEntry(
        "Daily 6",
        "daily6"
        );
    public static AchievementM.AchievementInfoEntry DAILY7 = new AchievementM.AchievementInfoEntry(
        "Daily 7",
        "daily7"
        );
    public static AchievementM.AchievementInfoEntry DAILY8 = new AchievementM.AchievementInfoEntry(
        "Daily 8",
        "daily8"
        );
    public static AchievementM.AchievementInfoEntry DAILY9 = new AchievementM.AchievementInfoEntry(
        "Daily 9",
        "daily9"
        );

    /// <summary>
    /// Explore group, returned for RankPage.Explore.
    /// </summary>
    public static AchievementM.AchievementInfoEntry EXPLORE1 = new AchievementM.AchievementInfoEntry(
        "Explore 1",
        "explore1"
        );
    public static AchievementM.AchievementInfoEntry EXPLORE2 = new AchievementM.AchievementInfoEntry(
        "Explore 2",
        "explore2"
        );
    public static AchievementM.AchievementInfoEntry EXPLORE3 = new AchievementM.AchievementInfoEntry(
        "Explore 3",
        "explore3"
        );
    public static AchievementM.AchievementInfoEntry EXPLORE4 = new AchievementM.AchievementInfoEntry(
        "Explore 4",
        "explore4"
        );
    public static AchievementM.AchievementInfoEntry EXPLORE5 = new AchievementM.AchievementInfoEntry(
        "Explore 5",
        "explore5"
        );
    public static AchievementM.AchievementInfoEntry EXPLORE6 = new AchievementM.AchievementInfoEntry(
        "Explore 6",
        "explore6"
        );
    public static AchievementM.AchievementInfoEntry EXPLORE7 = new AchievementM.AchievementInfoEntry(
        "Explore 7",
        "explore7"
        );
    public static AchievementM.AchievementInfoEntry EXPLORE8 = new AchievementM.AchievementInfoEntry(
        "Explore 8",
        "explore8"
        );
    public static AchievementM.AchievementInfoEntry EXPLORE9 = new AchievementM.AchievementInfoEntry(
        "Explore 9",
        "explore9"
        );

    /// <summary>
    /// Endless group, returned for RankPage.Endless.
    /// </summary>
    public static AchievementM.AchievementInfoEntry ENDLESS1 = new AchievementM.AchievementInfoEntry(
        "Endless 1",
        "endless1"
        );
    public static AchievementM.AchievementInfoEntry ENDLESS2 = new AchievementM.AchievementInfoEntry(
        "Endless 2",
        "endless2"
        );
    public static AchievementM.AchievementInfoEntry ENDLESS3 = new AchievementM.AchievementInfoEntry(
        "Endless 3",
        "endless3"
        );
    public static AchievementM.AchievementInfoEntry ENDLESS4 = new AchievementM.AchievementInfoEntry(
        "Endless 4",
        "endless4"
        );
    public static AchievementM.AchievementInfoEntry ENDLESS5 = new AchievementM.AchievementInfoEntry(
        "Endless 5",
        "endless5"
        );
    public static AchievementM.AchievementInfoEntry ENDLESS6 = new AchievementM.AchievementInfoEntry(
        "Endless 6",
        "endless6"
        );
    public static AchievementM.AchievementInfoEntry ENDLESS7 = new AchievementM.AchievementInfoEntry(
        "Endless 7",
        "endless7"
        );
    public static AchievementM.AchievementInfoEntry ENDLESS8 = new AchievementM.AchievementInfoEntry(
        "Endless 8",
        "endless8"
        );
    public static AchievementM.AchievementInfoEntry ENDLESS9 = new AchievementM.AchievementInfoEntry(
        "Endless 9",
        "endless9"
        );

    /// <summary>
    /// Maps a page and a 1-based position to a catalogue entry without reflection. For example,
    /// (RankPage.Daily, 3) enters the Daily branch and returns DAILY3. A number outside 1 to 9,
    /// such as 0 or 10, matches no case and falls through to the final null, as does any page other
    /// than the four checked.
    /// </summary>
    public static AchievementM.AchievementInfoEntry GetAchievementForPage(RankPage page, int number) {

        if (page == RankPage.Story) {
            switch (number) {
                case 1: return STORY1;
                case 2: return STORY2;
                case 3: return STORY3;
                case 4: return STORY4;
                case 5: return STORY5;
                case 6: return STORY6;
                case 7: return STORY7;
                case 8: return STORY8;
                case 9: return STORY9;
            }
        }
        else if (page == RankPage.Daily) {
            switch (number) {
                case 1: return DAILY1;
                case 2: return DAILY2;
                case 3: return DAILY3;
                case 4: return DAILY4;
                case 5: return DAILY5;
                case 6: return DAILY6;
                case 7: return DAILY7;
                case 8: return DAILY8;
                case 9: return DAILY9;
            }
        }
        else if (page == RankPage.Explore) {
            switch (number) {
                case 1: return EXPLORE1;
                case 2: return EXPLORE2;
                case 3: return EXPLORE3;
                case 4: return EXPLORE4;
                case 5: return EXPLORE5;
                case 6: return EXPLORE6;
                case 7: return EXPLORE7;
                case 8: return EXPLORE8;
                case 9: return EXPLORE9;
            }
        }
        else if (page == RankPage.Endless) {
            switch (number) {
                case 1: return ENDLESS1;
                case 2: return ENDLESS2;
                case 3: return ENDLESS3;
                case 4: return ENDLESS4;
                case 5: return ENDLESS5;
                case 6: return ENDLESS6;
                case 7: return ENDLESS7;
                case 8: return ENDLESS8;
                case 9: return ENDLESS9;
            }
        }

        // Reached for unknown pages and out-of-range numbers, so callers must handle null.
        return null;
    }

    /// <summary>
    /// Returns the whole catalogue, building it only once. Later calls return the same array
    /// instance, so a caller that writes into it changes what every other caller sees.
    /// </summary>
    public static AchievementM.AchievementInfoEntry[] GetAchievements() {
        if (_achievements == null) {
            Type bindingType = typeof(AchievementList);

            // GetValue ignores its object argument for static fields, so passing the Type here
            // still reads the shared value. The array's order is whatever reflection returns, so
            // look entries up by name or page rather than by index.
            _achievements =
                (
                    from FieldInfo info in bindingType.GetFields(BindingFlags.Public | BindingFlags.Static)
                    select (AchievementM.AchievementInfoEntry)info.GetValue(bindingType)
                    )
                    .ToArray();
        }

        return _achievements;
    }

    /// <summary>
    /// Looks up by display Name, not LocalID: "Story 1" returns STORY1 while "story1" returns null,
    /// because the string equality is exact and case-sensitive. If two entries share a name, the
    /// first match in the cached array wins.
    /// </summary>
    public static AchievementM.AchievementInfoEntry GetAchievementWithName(string name) {
        var achievements = GetAchievements();

        foreach (AchievementM.AchievementInfoEntry entry in achievements) {
            if (entry.Name == name) {
                return entry;
            }
        }

        // Null when no entry has that name, including a null argument, since every entry here has
        // a non-null Name.
        return null;
    }
}
