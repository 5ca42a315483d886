// Stand-in for UnityEngine.Assertions (Unity engine): imported by the game, nothing of it used.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
