/*
 * Code-behind for an ear-side indicator that exposes bindable settings for dual-side support, icon
 * height, icon visibility and orientation. Changing IsHorizontal re-docks the icon and label pairs
 * for the left ear, the right ear and both ears, switching between side-by-side and stacked
 * layouts.
 */
using System.Windows;
using System.Windows.Controls;

namespace Modules.BaseModule.Views.Common
{
    /// <summary>
    /// Shows the currently selected earside via an icon
    /// Shown is left ear, right ear or both ears
    /// </summary>
    public partial class EarsideView : UserControl
    {
        public EarsideView()
        {
            InitializeComponent();
        }

        public bool SupportDualEarside
        {
            get { return (bool)GetValue(SupportDualEarsideProperty); }
            set { SetValue(SupportDualEarsideProperty, value); }
        }
        /// <summary>
        /// Registered without metadata, so the default is false; IconVisibility below likewise
        /// defaults to Visible, the enum's default value.
        /// </summary>
        static readonly DependencyProperty SupportDualEarsideProperty = DependencyProperty.Register("SupportDualEarside", typeof(bool), typeof(EarsideView));

        public double IconHeight
        {
            get { return (double)GetValue(IconHeightProperty); }
            set { SetValue(IconHeightProperty, value); }
        }
        /// <summary>
        /// Icons are 40 device-independent units high unless set.
        /// </summary>
        static readonly DependencyProperty IconHeightProperty = DependencyProperty.Register("IconHeight", typeof(double), typeof(EarsideView), new PropertyMetadata(40.0));

        public Visibility IconVisibility
        {
            get { return (Visibility)GetValue(IconVisibilityProperty); }
            set { SetValue(IconVisibilityProperty, value); }
        }
        static readonly DependencyProperty IconVisibilityProperty = DependencyProperty.Register("IconVisibility", typeof(Visibility), typeof(EarsideView));

        public bool IsHorizontal
        {
            get { return (bool)GetValue(IsHorizontalProperty); }
            set { SetValue(IsHorizontalProperty, value); }
        }
        /// <summary>
        /// The callback runs only when the value changes, so a view left at the default false never
        /// has UpdateAlignment applied by code; the stacked docking is set here only after a switch
        /// back from true.
        /// </summary>
        static readonly DependencyProperty IsHorizontalProperty = DependencyProperty.Register("IsHorizontal", typeof(bool), typeof(EarsideView), new PropertyMetadata(false, OnIsHorizontalPropertyCallback));

        private void UpdateAlignment()
        {
            if (IsHorizontal)
            {
                // Horizontal: the left ear's icon docks to the right of its text, while the
                // right-ear and both-ears icons dock to the left of theirs.
                DockPanel.SetDock(LeftIcon, Dock.Right);
                DockPanel.SetDock(LeftText, Dock.Left);
                DockPanel.SetDock(RightIcon, Dock.Left);
                DockPanel.SetDock(RightText, Dock.Right);
                DockPanel.SetDock(BothIcon, Dock.Left);
                DockPanel.SetDock(BothText, Dock.Right);
            }
            else
            {
                // Vertical: every icon docks on top, with its text underneath.
                DockPanel.SetDock(LeftIcon, Dock.Top);
                DockPanel.SetDock(LeftText, Dock.Bottom);
                DockPanel.SetDock(RightIcon, Dock.Top);
                DockPanel.SetDock(RightText, Dock.Bottom);
                DockPanel.SetDock(BothIcon, Dock.Top);
                DockPanel.SetDock(BothText, Dock.Bottom);
            }
        }

        static void OnIsHorizontalPropertyCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback receives the owner as a DependencyObject, so it is cast back before
            // updating.
            EarsideView self = d as EarsideView;
            if (self != null)
                self.UpdateAlignment();
        }
    }
}
