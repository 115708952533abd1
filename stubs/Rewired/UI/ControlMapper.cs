// Stand-in for Rewired's ControlMapper (the remapping screen): opens and reports isOpen.
using UnityEngine;

namespace Rewired.UI.ControlMapper
{
    public class ControlMapper : MonoBehaviour
    {
        public bool isOpen { get; private set; }

        public void Open()
        {
            isOpen = true;
        }
    }
}
