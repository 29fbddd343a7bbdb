// Makers' framework: the input enums.
namespace Lorrevia.Input
{
    /// <summary>
    /// Gamepad buttons. Names are used as glyph tags ("{Gamepad_Button" + name + "}").
    /// </summary>
    public enum Buttons
    {
        A,
        B,
        X,
        Y,
        LeftShoulder,
        RightShoulder,
        Back,
        Start,
        LeftStick,
        RightStick,
        DPadUp,
        DPadDown,
        DPadLeft,
        DPadRight,
        /// <summary>
        /// Not a button: the number of buttons.
        /// </summary>
        Count
    }

    /// <summary>
    /// Gamepad triggers; Trigger2_CrossTypeTrigger reads either one.
    /// </summary>
    public enum Trigger
    {
        Left,
        Right,
        Trigger2_CrossTypeTrigger
    }

    /// <summary>
    /// Gamepad sticks.
    /// </summary>
    public enum Stick
    {
        Left,
        Right
    }

    /// <summary>
    /// One axis of a stick.
    /// </summary>
    public enum Axis
    {
        Horizontal,
        Vertical
    }

    /// <summary>
    /// A direction of a stick (or of the menu cursor).
    /// </summary>
    public enum StickDirection
    {
        Up,
        Down,
        Left,
        Right
    }

    /// <summary>
    /// Kind of an input list of a group and of a bindable action: buttons read as held/pressed/
    /// released, axes as a Vector2. Digital is a held button, DigitalAction a one-shot action,
    /// Axis one axis (two keys or one stick axis), StickAxis two axes (four keys or a stick).
    /// </summary>
    public enum InputType
    {
        Button,
        Axis,
        Digital,
        DigitalAction,
        StickAxis
    }

    /// <summary>
    /// Shape of a stick's dead zone: on the stick's distance from its centre.
    /// </summary>
    public enum DeadZoneTypes
    {
        Circular
    }
}
