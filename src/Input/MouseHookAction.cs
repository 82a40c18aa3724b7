/*
 * Lists mouse button press and release actions and wheel movement as enum values.
 */
namespace sixScreenRec.App.Input;

public enum MouseHookAction
{
    LeftDown,
    LeftUp,
    RightDown,
    RightUp,
    MiddleDown,
    MiddleUp,
    Wheel
}
