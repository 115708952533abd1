// Stand-in for Unity's UnityAction: a callback with no arguments.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
