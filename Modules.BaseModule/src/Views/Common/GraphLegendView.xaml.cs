/*
 * Code-behind for a graph legend that keeps its IsCommentPopupOpen dependency property and the
 * view model's IsEditingComment in step in both directions. The subscription uses the DataContext
 * at the moment the control loads, and opening the popup moves keyboard focus into the comment
 * box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Modules.BaseModule.ViewModels.Common;
using Seldavex.MvvmTools.Commands;

namespace Modules.BaseModule.Views.Common
{
    /// <summary>
    /// Interaction logic for GraphLegendView.xaml
    /// </summary>
    public partial class GraphLegendView : UserControl
    {
        public GraphLegendView()
        {
            InitializeComponent();
            Loaded += (s, e) => SubscribeEvents();
        }

        public GraphLegendView(object context)
        {
            DataContext = context;
            InitializeComponent();
            Loaded += (s, e) => SubscribeEvents();
        }

        /// <summary>
        /// When the comment popup is openend, put the focus on the TextBox
        /// </summary>
        private void EditComment_OnOpened(object sender, EventArgs e)
        {
            // The comment box receives keyboard focus as soon as the popup opens.
            CommentTextBox.Focus();
        }

        private void SubscribeEvents()
        {
            var vm = DataContext as BaseLegendViewModel;
            if(vm != null)
            {
                vm.PropertyChanged += (s, e) =>
                {
                    // Changes are mirrored only while the legend is visible, so a hidden legend's
                    // popup keeps its state when the view model starts or stops editing.
                    if (e.PropertyName == "IsEditingComment" && IsVisible)
                    {
                        IsCommentPopupOpen = vm.IsEditingComment;
                    }
                };
            }
        }

        #region IsCommentPopupOpen property
        public bool IsCommentPopupOpen
        {
            get => (bool)GetValue(IsCommentPopupOpenProperty);
            set => SetValue(IsCommentPopupOpenProperty, value);
        }

        static readonly DependencyProperty IsCommentPopupOpenProperty = 
            DependencyProperty.Register(nameof(IsCommentPopupOpen), typeof(bool), typeof(GraphLegendView), new PropertyMetadata(OnCommentPopupOpenPropertyChangedCallback));

        static void OnCommentPopupOpenPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Writes the popup state back to the view model; because change callbacks fire only on
            // real changes, a round trip starting at the view model ends once both sides hold the
            // same value.
            if (d is GraphLegendView self && self?.DataContext is BaseLegendViewModel vm)
                vm.IsEditingComment = (bool)e.NewValue;
        }
        #endregion
    }
}
