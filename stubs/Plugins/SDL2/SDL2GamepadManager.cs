// Stand-in for the SDL2 gamepad device: no pads are connected.
namespace Lorrevia.Input.SDL2
{
    public class SDL2GamepadManager : GamepadManager
    {
        public static void Init()
        {
            new SDL2GamepadManager();
        }

        public override void Poll()
        {
        }
    }
}
