/// <summary>
/// Where a level list comes from: the story, the local workshop, online queries, favourites, the
/// daily challenge, endless modes, followed players, or admin views.
/// </summary>
public enum LevelType
{
    Story,
    LocalWorkshop,
    OnlineLatest,
    OnlinePopular,
    OnlineUser,
    OnlineSelf,
    Favourites,
    DailyChallenge,
    AdminEdit,
    AdminDailyChallenge,
    ARHuntA,
    AdminPalette,
    Username,
    AdminMoves,
    AdminAllTime,
    AdminQuality,
    AdminReports,
    AdminEndless,
    EndlessNormal,
    EndlessDifficult,
    Following
}
