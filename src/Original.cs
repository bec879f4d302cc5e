/*
 * An OriginalInternal subclass with no added members; SceneOptimizer.AddOriginal attaches it where
 * no OriginalInternal exists.
 */
namespace ZenneDor.SceneOptimizer
{
    public class Original : OriginalInternal
    {
        
    }
}
