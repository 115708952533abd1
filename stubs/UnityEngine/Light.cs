// Stand-in for Unity's Light: keeps its intensity. Lights nothing.
namespace UnityEngine
{
    public partial class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }
}
