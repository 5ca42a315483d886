// Stand-in for Unity UI Extensions (outside library): the game imports the namespace and calls nothing in it.
namespace UnityEngine.UI.Extensions
{
    internal static class Namespace
    {
    }
}
