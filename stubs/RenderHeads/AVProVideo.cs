// Stand-in for RenderHeads AVPro Video (outside library): the game imports the namespace and calls nothing in it.
namespace RenderHeads.Media.AVProVideo
{
    internal static class Namespace
    {
    }
}
