/*
 * Stores or deletes a Rem point, keyed by ear and frequency; deleting needs no level.
 */
using Common.Interfaces.Enums;

namespace Common.ElvaNia.Module.ViewModels.Rem
{
    public interface IRemDataEdit
    {
        void StorePoint(Earside earside, int frequency, double level);
        void DeletePoint(Earside earside, int frequency);
    }
}
