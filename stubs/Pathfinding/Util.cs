// Stand-in for the A* Pathfinding Project (outside library): the game imports Pathfinding.Util and calls nothing in it.
namespace Pathfinding.Util
{
    internal static class Namespace
    {
    }
}
