/*
 * Lets an audiogram view store or delete a point for a given ear at a chart position.
 * CanDeletePoint answers for the same point and ear before DeletePoint is called.
 */
using System.ComponentModel;
using System.Windows;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;

namespace Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram
{
    public interface IAudiometryStoreViewModel : INotifyPropertyChanged
    {
        IEarsideController EarsideController { get; }
        /// <summary>
        /// needControlToBeDown defaults to false for both store and delete.
        /// </summary>
        void StorePoint(Point point, Earside earside, bool needControlToBeDown = false);
        bool CanDeletePoint(Point point, Earside earside);
        void DeletePoint(Point point, Earside earside, bool needControlToBeDown = false);
    }
}
