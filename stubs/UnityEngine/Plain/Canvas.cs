// Stand-in for UnityEngine (Unity engine): Canvas and CanvasGroup (values kept; nothing is drawn), cursor, IMGUI events.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum CursorLockMode { None, Locked, Confined }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public Camera worldCamera { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    // IMGUI's event queue: no window, so it is always empty.
    public sealed class Event
    {
        public bool isKey { get; set; }

        public static int GetEventCount()
        {
            return 0;
        }

        public static bool PopEvent(Event outEvent)
        {
            return false;
        }
    }
}
