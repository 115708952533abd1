// Stand-in for Unity's EventSystem: the UI's input dispatcher. No UI input is sent here.
namespace UnityEngine.EventSystems
{
    public partial class EventSystem : MonoBehaviour
    {
    }
}
