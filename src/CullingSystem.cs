/*
 * A CullingSystemInternal subclass with no added members; the example adds it to its scene.
 */
namespace ZenneDor.SceneOptimizer
{
    public class CullingSystem : CullingSystemInternal
    {
        
    }
}
