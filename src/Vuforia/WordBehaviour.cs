// ReSharper disable once CheckNamespace
namespace Vuforia
{
    /// <summary>
    /// This is a concrete type that Unity can attach as a component. All behaviour comes unchanged
    /// from WordAbstractBehaviour.
    /// </summary>
    public class WordBehaviour : WordAbstractBehaviour
    {
    }
}
