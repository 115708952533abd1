// Stand-in for Rewired's ControlMapper (the remapping screen): opens and closes, reports isOpen, and tells
// its listeners when it closes.
using System;
using UnityEngine;

namespace Rewired.UI.ControlMapper
{
    public class ControlMapper : MonoBehaviour
    {
        public bool isOpen { get; private set; }

        public event Action ScreenClosedEvent;

        public void Open()
        {
            isOpen = true;
        }

        public void Close(bool save)
        {
            if (!isOpen) return;
            isOpen = false;
            ScreenClosedEvent?.Invoke();
        }
    }
}
