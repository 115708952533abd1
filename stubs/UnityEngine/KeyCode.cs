// Stand-in for Unity's KeyCode: the keys the code reads (Unity's numbers), and the mouse buttons Input maps to.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        A = 97,
        C = 99,
        D = 100,
        E = 101,
        S = 115,
        W = 119,
        Delete = 127,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        LeftControl = 306,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }
}
