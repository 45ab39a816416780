/*
 * Makes the base converter's hidden state Hidden when the linked LevelsView asks for it, and
 * Collapsed otherwise or when no view is set; assignments are ignored.
 */
using System.Windows;
using Seldavex.MvvmTools.Converters;

namespace Modules.AudBaseModule.Views
{
    public class LevelVisibilityConverter : VisibilityConverter
    {
        public LevelsView LevelsView { get; set; }

        public override Visibility? HiddenVisibility
        {
            get => LevelsView?.UseHiddenVisibility ?? false ? Visibility.Hidden : Visibility.Collapsed;
            set { }
        }
    }
}
