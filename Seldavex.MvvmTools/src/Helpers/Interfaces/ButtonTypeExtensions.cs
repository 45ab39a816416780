/*
 * Sorts button types into two groups: Cancel, Close, No, Exit and Stop are cancel types, and every
 * other value, including Yes and Undefined, counts as OK.
 */
namespace Seldavex.MvvmTools.Helpers.Interfaces
{
    public static class ButtonTypeExtensions
    {
        public static bool IsCancel(this ButtonType buttonType)
        {
            return buttonType == ButtonType.Cancel || buttonType == ButtonType.Close || buttonType == ButtonType.No
                   || buttonType == ButtonType.Exit || buttonType == ButtonType.Stop;
        }

        public static bool IsOK(this ButtonType buttonType)
        {
            return !IsCancel(buttonType);
        }

    }
}
