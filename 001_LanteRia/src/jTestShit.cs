/*
 * Shows a combo count on a label every frame, also in the editor: below 5 as is, then cycling 1 to
 * 8 in four digits.
 */
using UnityEngine;

[ExecuteInEditMode]
public class jTestShit : MonoBehaviour {
    public UILabel label;
    public int _nCombo = 0;

    void Update () {
        if (_nCombo < 5)
        {
            label.text = _nCombo.ToString();
        }
        else
        {
            // For example, 5 gives 0001, 12 gives 0008 through the zero case, and 13 wraps back to
            // 0001.
            int num = (_nCombo - 4) % 8;

            if (num == 0)
            {
                num = 8;
            }

            label.text = num.ToString("0000");
        }
	}
}
