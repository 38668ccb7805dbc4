namespace LandeTor
{
    public class FixedPagesLayout : PagesLayout
    {
        // This implementation does not currently support duplication.
        public override int GetFullLevelIndex(LevelSelectButton button)
        {
            return 0;
        }
    }
}
