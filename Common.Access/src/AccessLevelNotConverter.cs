/*
 * Turns the inherited access-level range check into its inverse result.
 */
namespace Common.Access
{
    public class AccessLevelNotConverter :
        AccessLevelConverter
    {
        public AccessLevelNotConverter()
            => this.Condition = false;
    }
}
