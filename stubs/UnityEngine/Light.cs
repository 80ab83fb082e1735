// Stand-in for UnityEngine.Light: keeps its state and lights nothing.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        /// <summary>Per layer (32), the distance beyond which shadows are culled; 0 uses the far plane.</summary>
        public float[] layerShadowCullDistances = new float[32];
    }
}
