// Stand-in for UnityEngine (Unity engine): Touch and TouchPhase (no touch screen here).
namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled,
    }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
    }
}
