/*
 * Allows, denies and queries features passed as untyped objects, with a text form.
 */
namespace Common.Interfaces.Core.Common
{
    public interface IFeatureControl
    {
        bool IsAllowed(object feature);
        bool IsDenied(object feature);
        void Allow(object feature);
        void Deny(object feature);
        string Text { get; }
    }
}
