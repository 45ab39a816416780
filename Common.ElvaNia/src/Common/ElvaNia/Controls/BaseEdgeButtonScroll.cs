/*
 * Scrolls one piece of content along a single axis inside a templated view area, using two edge
 * buttons and the mouse wheel instead of a scrollbar. The template must supply PART_ViewArea,
 * PART_Content, PART_ButtonA and PART_ButtonB. OnApplyTemplate wires these parts, and OnLoaded
 * builds the animation. Every content or size change runs Update, which recomputes how far the
 * content overflows the view. The scroll position is an offset kept between minus that overflow
 * and zero, applied as an animated leading margin on PART_Content. Each offset change also
 * refreshes the button enablement and the edge fades of the view area's opacity mask.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Common.ElvaNia.Controls
{
    public class BaseEdgeButtonScroll : ContentControl
    {
        /// <summary>
        /// Fixed at construction; selects the axis used for the margin, the scroll extent and the
        /// direction of the opacity mask.
        /// </summary>
        private readonly bool m_isVertical;
        private Button m_buttonA;
        private Button m_buttonB;
        private ContentControl m_contentControl;
        /// <summary>
        /// Current scroll position, held between minus m_scrollArea and zero by the Offset setter;
        /// zero shows the start of the content.
        /// </summary>
        private double m_offset;
        private FrameworkElement m_content;
        private double m_stepSize = 104;
        /// <summary>
        /// Distance by which the content overflows the view area along the axis; zero when the
        /// content fits.
        /// </summary>
        private double m_scrollArea;
        private Border m_viewArea;
        private Storyboard m_storyboard;
        private GradientStop m_gradientStopA;
        private GradientStop m_gradientStopB;
        private ThicknessAnimation m_thicknessAnimation;

        public BaseEdgeButtonScroll(bool isVertical)
        {
            m_isVertical = isVertical;
            // In the designer the Loaded hookup is skipped, so no animation or wheel handling is
            // built there.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                Loaded += OnLoaded;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Detaches so the storyboard and the wheel handler are created only once, even if the
            // control is loaded again.
            Loaded -= OnLoaded;
            m_thicknessAnimation = new ThicknessAnimation(new Thickness(0), new Duration(TimeSpan.FromMilliseconds(125)));
            m_storyboard = new Storyboard();
            string key = $"s{m_storyboard.GetHashCode()}";
            Resources.Add(key, m_storyboard);

            m_storyboard.Children.Add(m_thicknessAnimation);
            // If the template is applied again later, OnApplyTemplate re-targets the animation to
            // the new PART_Content.
            Storyboard.SetTarget(m_thicknessAnimation, m_contentControl);
            Storyboard.SetTargetProperty(m_thicknessAnimation, new PropertyPath(MarginProperty));
            PreviewMouseWheel += OnPreviewMouseWheel;
        }

        private void OnPreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // A standard wheel notch is 120. With the default step of 104, Delta 120 adds 104 and
            // moves toward the start, while Delta -240 subtracts 208.
            Offset += e.Delta / 120d * m_stepSize;
            e.Handled = true;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            Update();
        }

        private double Offset
        {
            get
            {
                return m_offset;
            }
            set
            {
                // The first check skips an unchanged request. The second check, after clamping,
                // skips requests that clamp to the current value, such as scrolling further past
                // an end.
                if (m_offset == value)
                {
                    return;
                }

                if (value > 0)
                {
                    value = 0;
                }

                if (value < -m_scrollArea)
                {
                    value = -m_scrollArea;
                }

                if (m_offset == value)
                {
                    return;
                }

                m_offset = value;

                // Starting from the current margin lets a new step continue from wherever a
                // running animation has reached.
                m_thicknessAnimation.From = m_contentControl.Margin;
                m_thicknessAnimation.To = m_isVertical ? new Thickness(0, m_offset, 0, 0) : new Thickness(m_offset, 0, 0, 0); 
                m_storyboard.Begin(this);

                // ButtonA moves toward the start, so it is enabled only while the offset is below
                // zero. ButtonB is enabled only while content remains beyond the far end.
                m_buttonA.IsEnabled = m_offset < 0;
                m_buttonB.IsEnabled = m_offset > -m_scrollArea;
                // A transparent edge stop fades that edge to show that content is hidden there;
                // black keeps the edge fully opaque.
                m_gradientStopA.Color = m_offset < 0 ? Colors.Transparent : Colors.Black;
                m_gradientStopB.Color = m_offset > -m_scrollArea ? Colors.Transparent : Colors.Black;
            }
        }

        public double StepSize
        {
            get
            {
                return m_stepSize;
            }
            set
            {
                m_stepSize = value;
            }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (m_content != null)
            {
                m_content.SizeChanged -= OnContentSizeChanged;
            }

            // Content that is not a FrameworkElement, such as a plain string, yields null and is
            // treated as having nothing to scroll.
            m_content = newContent as FrameworkElement;
            if (m_content != null)
            {
                m_content.SizeChanged += OnContentSizeChanged;
            }

            if (m_contentControl != null)
            {
                m_contentControl.Content = newContent;
            }

            Update();
        }

        private double ScrollValue
        {
            get
            {
                // Positive when the content is larger than the view. For example, a content width
                // of 500 in a view 200 wide gives 300.
                return m_isVertical ? m_content.ActualHeight - m_viewArea.ActualHeight : m_content.ActualWidth - m_viewArea.ActualWidth;
            }
        }

        private void Update()
        {
            // Before OnApplyTemplate has run there are no parts to update.
            if (m_buttonA == null || m_buttonB == null || m_contentControl == null)
            {
                return;
            }

            if (m_content == null || ScrollValue <= 0)
            {
                Offset = 0;
                m_buttonA.Visibility = Visibility.Collapsed;
                m_buttonB.Visibility = Visibility.Collapsed;
                m_scrollArea = 0;
            }
            else
            {
                m_buttonA.Visibility = Visibility.Visible;
                m_buttonB.Visibility = Visibility.Visible;
                m_scrollArea = ScrollValue;
                // When the view grows or the content shrinks, an offset outside the new range is
                // pulled back. For example, offset -250 with a new scroll area of 100 becomes
                // -100.
                if (m_offset < -m_scrollArea)
                {
                    Offset = -m_scrollArea;
                }

                m_buttonA.IsEnabled = m_offset < 0;
                m_buttonB.IsEnabled = m_offset > -m_scrollArea;
            }

            m_gradientStopA.Color = m_offset < 0 ? Colors.Transparent : Colors.Black;
            m_gradientStopB.Color = m_offset > -m_scrollArea ? Colors.Transparent : Colors.Black;
        }

        private void OnContentSizeChanged(object sender, SizeChangedEventArgs args)
        {
            Update();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_buttonA = (Button)GetTemplateChild("PART_ButtonA");
            m_buttonB = (Button)GetTemplateChild("PART_ButtonB");
            m_contentControl = (ContentControl)GetTemplateChild("PART_Content");
            m_viewArea = (Border)GetTemplateChild("PART_ViewArea");
            if (m_buttonA == null || m_buttonB == null || m_contentControl == null || m_viewArea == null)
            {
                throw new Exception("Template must contain PART_ViewArea, PART_Content, PART_ButtonA, and PART_ButtonB");
            }

            m_buttonA.Click += OnButtonAClick;
            m_buttonB.Click += OnButtonBClick;
            m_contentControl.Content = Content;

            // The switchable stops sit at the edges, 0 and 1, and black from 0.01 to 0.99 keeps
            // the middle opaque, so each fade covers only the outer 1 percent.
            var stops = new GradientStopCollection();
            m_gradientStopA = new GradientStop(Colors.Transparent, 0.0);
            stops.Add(m_gradientStopA);
            stops.Add(new GradientStop(Colors.Black, 0.01));
            stops.Add(new GradientStop(Colors.Black, 0.99));
            m_gradientStopB = new GradientStop(Colors.Transparent, 1.0);
            stops.Add(m_gradientStopB);
            m_viewArea.OpacityMask = new LinearGradientBrush(stops)
            {
                StartPoint = new Point(0.0, 0.0),
                EndPoint = m_isVertical ? new Point(0.0, 1.0) : new Point(1.0, 0.0)
            };

            m_viewArea.SizeChanged += OnSizeChanged;

            if (m_thicknessAnimation != null)
            {
                Storyboard.SetTarget(m_thicknessAnimation, m_contentControl);
            }

            Update();
        }

        private void OnButtonBClick(object sender, RoutedEventArgs args)
        {
            // Moves the content one step toward its end, clamped by Offset. For example, with a
            // scroll area of 300, offset -250 becomes -300 and ButtonB is disabled.
            Offset -= m_stepSize;
        }

        private void OnButtonAClick(object sender, RoutedEventArgs args)
        {
            Offset += m_stepSize;
        }
    }
    
    public class HorizontalEdgeButtonScroll : BaseEdgeButtonScroll
    {
        /// <summary>
        /// Each subclass gets its own default style key, so the theme style for that type must
        /// provide the required template parts.
        /// </summary>
        static HorizontalEdgeButtonScroll()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HorizontalEdgeButtonScroll), new FrameworkPropertyMetadata(typeof(HorizontalEdgeButtonScroll)));
        }

        public HorizontalEdgeButtonScroll() : base(false)
        {
        }
    }

    public class VerticalEdgeButtonScroll : BaseEdgeButtonScroll
    {
        static VerticalEdgeButtonScroll()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VerticalEdgeButtonScroll), new FrameworkPropertyMetadata(typeof(VerticalEdgeButtonScroll)));
        }

        public VerticalEdgeButtonScroll() : base(true)
        {
        }
    }
}
