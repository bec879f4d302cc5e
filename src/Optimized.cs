/*
 * An OptimizedInternal subclass with no added members; SceneOptimizer.AddOptimized attaches it
 * where no OptimizedInternal exists.
 */
namespace ZenneDor.SceneOptimizer
{
    public class Optimized : OptimizedInternal
    {
        
    }
}
