// ReSharper disable once CheckNamespace
namespace Vuforia
{
    /// <summary>
    /// This is a concrete type for the configuration. All members come unchanged from
    /// VuforiaAbstractConfiguration.
    /// </summary>
    public class VuforiaConfiguration : VuforiaAbstractConfiguration
    {
    }
}
