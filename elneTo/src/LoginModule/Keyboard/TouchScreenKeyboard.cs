/*
 * Declares an empty internal class with no members or behavior.
 */
namespace LoginModule.Keyboard
{
    class TouchScreenKeyboard
    {
    }
}
