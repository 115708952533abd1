// Stand-in for Unity's LoadSceneMode: Single replaces the loaded scenes, Additive adds to them.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }
}
