// Stand-in for Unity's SortingGroup: keeps the sorting layer and order its renderers draw at. Sorts nothing.
namespace UnityEngine.Rendering
{
    public sealed partial class SortingGroup : Behaviour
    {
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
    }
}
