/*
 * Declares a coupler with a get-only Id and Name.
 */
namespace Common.Interfaces.Core.Aud
{
    public interface ICoupler
    {
        string Id { get; }
        string Name { get; }
    }
}
