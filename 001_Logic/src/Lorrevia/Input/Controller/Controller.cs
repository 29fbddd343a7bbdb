// Makers' framework: the devices a bind is on.
namespace Lorrevia.Input.Controller
{
    /// <summary>
    /// The devices an action can be bound on; XBox360 stands for any gamepad.
    /// </summary>
    public enum Controller
    {
        Keyboard,
        Mouse,
        XBox360
    }
}
