// Stand-in for Unity's UnityEngine.KeyCode: the keys the game names (Unity's values).
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        BackQuote = 96,
        A = 97,
        D = 100,
        S = 115,
        W = 119
    }
}
