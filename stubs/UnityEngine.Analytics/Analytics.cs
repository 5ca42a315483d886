// Stand-in for UnityEngine.Analytics (Unity Analytics): imported by the game, nothing of it used; nothing is sent.
namespace UnityEngine.Analytics
{
    public static class Analytics
    {
    }
}
