using System.Windows;
using System.Windows.Controls;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections.Interfaces;
using Modules.RemModule.ViewModels.RemCommon;

namespace Modules.RemModule.Views.RemCommon
{
    /// <summary>
    /// Interaction logic for RemLegendView.xaml
    /// </summary>
    public partial class RemLegendView : UserControl
    {
        //////////////////////////////////////////////////////////////////////////

        public RemLegendView()
        {
            InitializeComponent();
        }

        //////////////////////////////////////////////////////////////////////////

        public RemLegendView(object context)
        {
            // Set before InitializeComponent so bindings resolve against this context from the
            // start.
            DataContext = context;

            InitializeComponent();
        }

        //////////////////////////////////////////////////////////////////////////

        public Earside StaticEarside
        {
            get { return (Earside)GetValue(StaticEarsideProperty); }
            set { SetValue(StaticEarsideProperty, value); }
        }

        /// <summary>
        /// Selects which ear's legend list LegendViewModels returns.
        /// </summary>
        private static readonly DependencyProperty StaticEarsideProperty =
            DependencyProperty.Register("StaticEarside", typeof(Earside), typeof(RemLegendView));

        //////////////////////////////////////////////////////////////////////////

        private IRemLegendViewModel RemLegendVm => DataContext as IRemLegendViewModel;
        /// <summary>
        /// The test of an IRemLegendViewModel (the on-top windows) or the REM test itself (the test
        /// views); null for any other DataContext, and LegendViewModels is then null too.
        /// </summary>
        private BaseRemTestViewModel RemTestVm => RemLegendVm?.RemTestViewModel ?? DataContext as BaseRemTestViewModel;

        /// <summary>
        /// Only Earside.Right picks the right-ear list; every other value, including the default,
        /// picks the left one. This is a plain property, so a later change of StaticEarside or
        /// DataContext raises no change notification.
        /// </summary>
        public IObservableCollection<RemLegendViewModel> LegendViewModels => StaticEarside != Earside.Right ? RemTestVm?.RemLeftGraphLegendViewModels : RemTestVm?.RemRightGraphLegendViewModels;
    }
}
