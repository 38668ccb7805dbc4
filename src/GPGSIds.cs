/// <summary>
/// Compile-time string constants, one per achievement, grouped under a single static class. Code
/// can refer to an achievement by constant name rather than repeating its string literal, so a
/// changed identifier only needs editing here. The class holds no state and no methods.
/// </summary>
public static class GPGSIds
{
    public const string achievement_watcher = "ACHIEVEMENT_ID_WATCHER";
    public const string achievement_elder = "ACHIEVEMENT_ID_ELDER";
    public const string achievement_pioneer = "ACHIEVEMENT_ID_PIONEER";
    public const string achievement_tinkerer = "ACHIEVEMENT_ID_TINKERER";
    public const string achievement_custodian = "ACHIEVEMENT_ID_CUSTODIAN";
    public const string achievement_sage = "ACHIEVEMENT_ID_SAGE";
    public const string achievement_challenger = "ACHIEVEMENT_ID_CHALLENGER";
    public const string achievement_hero = "ACHIEVEMENT_ID_HERO";
    public const string achievement_tyro = "ACHIEVEMENT_ID_TYRO";
    public const string achievement_apprentice = "ACHIEVEMENT_ID_APPRENTICE";
    public const string achievement_grasshopper = "ACHIEVEMENT_ID_GRASSHOPPER";
    public const string achievement_defeater = "ACHIEVEMENT_ID_DEFEATER";
    public const string achievement_guard = "ACHIEVEMENT_ID_GUARD";
    public const string achievement_defender = "ACHIEVEMENT_ID_DEFENDER";
    public const string achievement_ranger = "ACHIEVEMENT_ID_RANGER";
    public const string achievement_ward = "ACHIEVEMENT_ID_WARD";
    public const string achievement_zen_master = "ACHIEVEMENT_ID_ZEN_MASTER";
    public const string achievement_champion = "ACHIEVEMENT_ID_CHAMPION";
    public const string achievement_conqueror = "ACHIEVEMENT_ID_CONQUEROR";
    public const string achievement_traveler = "ACHIEVEMENT_ID_TRAVELER";
    public const string achievement_defier = "ACHIEVEMENT_ID_DEFIER";
    public const string achievement_voyager = "ACHIEVEMENT_ID_VOYAGER";
    public const string achievement_vanquisher = "ACHIEVEMENT_ID_VANQUISHER";
    public const string achievement_wanderer = "ACHIEVEMENT_ID_WANDERER";
    public const string achievement_globetrotter = "ACHIEVEMENT_ID_GLOBETROTTER";
    public const string achievement_wayfarer = "ACHIEVEMENT_ID_WAYFARER";
    public const string achievement_perfectionist = "ACHIEVEMENT_ID_PERFECTIONIST";
    public const string achievement_master = "ACHIEVEMENT_ID_MASTER";
    public const string achievement_adept = "ACHIEVEMENT_ID_ADEPT";
    public const string achievement_guardian = "ACHIEVEMENT_ID_GUARDIAN";
    public const string achievement_explorer = "ACHIEVEMENT_ID_EXPLORER";
    public const string achievement_legend = "ACHIEVEMENT_ID_LEGEND";
    public const string achievement_protector = "ACHIEVEMENT_ID_PROTECTOR";
    public const string achievement_preserver = "ACHIEVEMENT_ID_PRESERVER";
    public const string achievement_rambler = "ACHIEVEMENT_ID_RAMBLER";
    public const string achievement_guru = "ACHIEVEMENT_ID_GURU";
}
