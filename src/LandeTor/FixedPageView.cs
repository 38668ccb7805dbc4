/*
 * Adds nothing to PageView; it only names a distinct view type.
 */
namespace LandeTor
{
    public class FixedPageView : PageView
    {
    }
}
