// Stand-in for LibTwitch (outside library): the game imports LibTwitch.PubSub and calls nothing in it.
namespace LibTwitch.PubSub
{
    internal static class Namespace
    {
    }
}
