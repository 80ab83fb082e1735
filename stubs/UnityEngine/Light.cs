// Stand-in for UnityEngine.Light: keeps its state and lights nothing.
namespace UnityEngine
{
    public class Light : Behaviour
    {
    }
}
