// Stand-in for UnityEngine.SocialPlatforms (Game Center / Google Play achievements): the achievement interface.
namespace UnityEngine.SocialPlatforms
{
    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        bool completed { get; }
    }
}
