// Stand-in for UnityEngine.Windows (Unity engine, Windows Store helpers): imported by the game, nothing of it used.
namespace UnityEngine.Windows
{
    public static class Crypto
    {
    }
}
