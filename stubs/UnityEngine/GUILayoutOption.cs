// Stand-in for Unity's GUILayoutOption: a size option of an immediate-mode GUI control (none are drawn).
namespace UnityEngine
{
    public sealed partial class GUILayoutOption
    {
    }
}
