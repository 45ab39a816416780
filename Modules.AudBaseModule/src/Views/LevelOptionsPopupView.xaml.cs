/*
 * Code-behind for an options popup that closes from its close button or the Escape key. It also
 * exposes a HideMultipliers flag, false by default, for its markup to bind to.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Modules.AudBaseModule.Views
{
    public partial class LevelOptionsPopupView : Popup
    {
        private static readonly DependencyProperty HideMultipliersProperty = DependencyProperty.Register("HideMultipliers", typeof(bool), typeof(LevelOptionsPopupView));

        public LevelOptionsPopupView()
        {
            InitializeComponent();
            // PreviewKeyDown tunnels, so Escape is seen even when a focused child control inside
            // the popup would handle the key itself.
            PreviewKeyDown += OnKeyDownHandler;
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            LevelOptionsPopup.IsOpen = false;
        }

        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                LevelOptionsPopup.IsOpen = false;
            }
        }

        public bool HideMultipliers
        {
            get { return (bool) GetValue(HideMultipliersProperty); }
            set { SetValue(HideMultipliersProperty, value); }
        }
    }
}
