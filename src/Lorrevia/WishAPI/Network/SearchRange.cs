/*
 * Names the range of a session search; Online is its only value.
 */
namespace Lorrevia.WishAPI.Network
{
    public enum SearchRange
    {
        Online
    }
}
