// Stand-in for NGUI's UISprite: keeps the atlas sprite name it shows.
using UnityEngine;

public class UISprite : UIWidget
{
    [SerializeField] string mSpriteName;

    public string spriteName
    {
        get { return mSpriteName; }
        set { mSpriteName = value; }
    }
}
