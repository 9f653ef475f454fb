/*
 * Names which of two buttons closed a message dialog, or None.
 */
namespace Cards.Common
{
    public enum MessageDialogResult
    {
        LeftButton,
        RightButton,
        None
    }
}
