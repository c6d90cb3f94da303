// Stand-in for Unity's post-processing stack: a volume is only its weight, as nothing is rendered.
namespace UnityEngine.Rendering.PostProcessing;

public class PostProcessVolume : Component
{
    public float weight;
}
