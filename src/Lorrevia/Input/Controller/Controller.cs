/*
 * The devices a bind can belong to: keyboard, mouse and one gamepad.
 */
namespace Lorrevia.Input.Controller
{
    public enum Controller
    {
        Keyboard,
        Mouse,
        Gamepad1,
    }
}
