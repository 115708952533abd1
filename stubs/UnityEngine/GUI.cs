// Stand-in for Unity's immediate-mode GUI: draws nothing but records the labels (where and what) of the latest
// frame's GUI pass in Labels, which a test can read; HostLoop.Reset clears it.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class GUI
    {
        static readonly List<KeyValuePair<Rect, string>> s_Labels = new List<KeyValuePair<Rect, string>>();
        static int s_LabelsFrame;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void HookReset()
        {
            HostLoop.Resetting += s_Labels.Clear;
        }

        // Each frame's GUI pass draws the screen anew: labels of an earlier frame are gone.
        public static List<KeyValuePair<Rect, string>> Labels
        {
            get
            {
                if (s_LabelsFrame != Time.frameCount) s_Labels.Clear();
                s_LabelsFrame = Time.frameCount;
                return s_Labels;
            }
        }

        public static void Label(Rect position, string text)
        {
            Labels.Add(new KeyValuePair<Rect, string>(position, text));
        }
    }
}
