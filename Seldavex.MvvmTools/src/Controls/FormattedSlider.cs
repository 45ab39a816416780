/*
 * Slider whose automatic value tooltip can be reformatted and can also appear on hover. The
 * tooltip is the base Slider's non-public _autoToolTip field, read by reflection and cached once
 * found. Drag start and drag delta reformat it; with ShowToolTipOnHover, entering the slider opens
 * it, forcing creation by simulating a drag if needed, and value changes while hovering refresh
 * its text.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Controls
{
    public class FormattedSlider : Slider
    {
        public static readonly DependencyProperty AutoToolTipFormatProperty = DependencyProperty.Register(
            "AutoToolTipFormat", typeof(string), typeof(FormattedSlider));
        public string AutoToolTipFormat
        {
            get => (string)GetValue(AutoToolTipFormatProperty);
            set => SetValue(AutoToolTipFormatProperty, value);
        }

        public static readonly DependencyProperty AutoToolTipFormatConverterProperty = DependencyProperty.Register(
            "AutoToolTipFormatConverter", typeof(IValueConverter), typeof(FormattedSlider), new PropertyMetadata(null));
        public IValueConverter AutoToolTipFormatConverter
        {
            get => (IValueConverter)GetValue(AutoToolTipFormatConverterProperty);
            set => SetValue(AutoToolTipFormatConverterProperty, value);
        }

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            base.OnThumbDragStarted(e);
            FormatAutoToolTipContent();
        }

        protected override void OnThumbDragDelta(DragDeltaEventArgs e)
        {
            base.OnThumbDragDelta(e);
            FormatAutoToolTipContent();
        }

        /// <summary>
        /// If the pointer is still over the slider when a drag ends, the tooltip is reopened.
        /// </summary>
        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            base.OnThumbDragCompleted(e);
            if (m_isHovering) OnMouseHover(true);
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            if (m_isHovering && AutoToolTip != null)
            {
                // The content is rebuilt from Value with AutoToolTipPrecision decimals before
                // formatting, e.g. 12.5 with precision 2 gives "12.50" in the current culture, so
                // the format wraps fresh text rather than its own earlier output.
                AutoToolTip.Content = Value.ToString("N" + AutoToolTipPrecision);
                FormatAutoToolTipContent();
            }
        }

        /// <summary>
        /// A converter, when set, takes precedence and receives the raw Value with
        /// AutoToolTipFormat as its parameter; otherwise the format string wraps whatever the
        /// tooltip currently shows, e.g. "{0} %" over "12.50" gives "12.50 %". With neither, the
        /// content is left as it is.
        /// </summary>
        private void FormatAutoToolTipContent()
        {
            if (AutoToolTip == null)
                return;

            if (AutoToolTipFormatConverter != null)
                AutoToolTip.Content = (string)AutoToolTipFormatConverter.Convert(Value, typeof(string),
                    AutoToolTipFormat, null);
            else
            {
                if (!string.IsNullOrEmpty(AutoToolTipFormat))
                    AutoToolTip.Content = string.Format(AutoToolTipFormat, AutoToolTip.Content);
            }
        }

        private ToolTip m_autoToolTip;
        private ToolTip AutoToolTip
        {
            get
            {
                // Only a non-null result is cached, so the field is read again on each access
                // until the base slider has created its tooltip.
                if (m_autoToolTip == null)
                {
                    var fldAutoToolTip =
                        typeof(Slider).GetField("_autoToolTip", BindingFlags.NonPublic | BindingFlags.Instance);
                    m_autoToolTip = fldAutoToolTip.GetValue(this) as ToolTip;
                }

                return m_autoToolTip;
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (ShowToolTipOnHover) OnMouseHover(true);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (ShowToolTipOnHover) OnMouseHover(false);
        }

        public static readonly DependencyProperty ShowToolTipOnHoverProperty = DependencyProperty.Register(
            "ShowToolTipOnHover", typeof(bool), typeof(FormattedSlider));
        public bool ShowToolTipOnHover
        {
            get => (bool)GetValue(ShowToolTipOnHoverProperty);
            set => SetValue(ShowToolTipOnHoverProperty, value);
        }

        /// <summary>
        /// Raises a drag start and completion with the track's thumb as source, so the base drag
        /// handling can create the tooltip without user input.
        /// </summary>
        private void ForceCreateToolTip()
        {
            var _thumb = new Func<Thumb>(() =>
                (Template.FindName("PART_Track", this) as Track)?.Thumb);
            
            OnThumbDragStarted(new DragStartedEventArgs(0, 0){Source = _thumb()} );
            OnThumbDragCompleted(new DragCompletedEventArgs(0, 0, true){Source = _thumb()});
        }

        /// <summary>
        /// Whether the pointer is over the slider, as last reported to OnMouseHover.
        /// </summary>
        bool m_isHovering = false;
        void OnMouseHover(bool mouseIn)
        {
            // Opens or closes the tooltip to match the pointer; if it still cannot be obtained,
            // only the hover flag changes.
            if (AutoToolTip == null) ForceCreateToolTip();
            if (AutoToolTip != null) AutoToolTip.IsOpen = mouseIn;
            
            m_isHovering = mouseIn;
        }
    }
}
