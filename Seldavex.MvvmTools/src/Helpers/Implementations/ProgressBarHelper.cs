using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
   /// <summary>
   /// Helper for the <see cref="ProgressBar"/>.
   /// </summary>
   public static class ProgressBarHelper
   {
      /// <summary>
      /// Gets or sets if the animation should be stopped when completing a stage. 
      /// </summary>
      public static bool GetStopAnimationOnCompletion(ProgressBar progressBar)
      {
         return (bool)progressBar.GetValue(StopAnimationOnCompletionProperty);
      }

      /// <summary>
      /// Sets if the animation should be stopped when completing a stage. 
      /// </summary>
      public static void SetStopAnimationOnCompletion(ProgressBar progressBar, bool value)
      {
         progressBar.SetValue(StopAnimationOnCompletionProperty, value);
      }

      /// <summary>
      /// Informs the control to stop an animation when completing a stage
      /// </summary>
      public static readonly DependencyProperty StopAnimationOnCompletionProperty = DependencyProperty.RegisterAttached("StopAnimationOnCompletion",
         typeof(bool), typeof(ProgressBarHelper), new PropertyMetadata(OnStopAnimationOnCompletionChanged));

      /// <summary>
      /// Called when the <see cref="StopAnimationOnCompletionProperty"/> property has been changed.
      /// </summary>
      private static void OnStopAnimationOnCompletionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
      {
         // Attached to anything other than a ProgressBar, the property is stored but has no
         // effect.
         if (!(obj is ProgressBar progressBar))
            return;

         bool disable = (bool)e.NewValue;
         if (disable)
         {
            // Loaded re-applies the rule once the template exists, and ValueChanged catches
            // reaching or leaving Maximum. Setting true twice in a row never happens here because
            // the callback only runs on an actual change, so handlers are not doubled.
            progressBar.Loaded += OnProgressBarLoaded;
            progressBar.ValueChanged += OnProgressBarValueChanged;
         }
         else
         {
            progressBar.Loaded -= OnProgressBarLoaded;
            progressBar.ValueChanged -= OnProgressBarValueChanged;
         }

         // Handlers attached after load would not fire until the next value change, so the state
         // is applied immediately when already loaded.
         if (progressBar.IsLoaded)
            ReevaluateAnimationVisibility(progressBar);
      }

      /// <summary>
      /// Called when the progressbar is loaded.
      /// </summary>
      private static void OnProgressBarLoaded(object sender, RoutedEventArgs e)
      {
         ReevaluateAnimationVisibility((ProgressBar)sender);
      }

      /// <summary>
      /// Called when the progressbar's value has been changed.
      /// </summary>
      private static void OnProgressBarValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
      {
         ProgressBar progressBar = (ProgressBar)sender;
         // Only transitions into or out of Maximum can change the animation's visibility, so all
         // other value changes are skipped. For example 40 to 60 of 100 is ignored, 90 to 100 and
         // 100 to 0 are not.
         if (e.NewValue != progressBar.Maximum && e.OldValue != progressBar.Maximum)
            return;

         ReevaluateAnimationVisibility(progressBar);
      }

      /// <summary>
      /// Re-evaluates the visibility of the animation element.
      /// </summary>
      private static void ReevaluateAnimationVisibility(ProgressBar progressBar)
      {
         // DisableAnimation wins over StopAnimationOnCompletion. SetCurrentValue is used so a
         // template binding or trigger on Visibility is not replaced by a local value.
         if (GetDisableAnimation(progressBar))
         {
            DependencyObject animationElement = GetAnimationElement(progressBar);
            animationElement?.SetCurrentValue(UIElement.VisibilityProperty, Visibility.Collapsed);
         }
         else if (GetStopAnimationOnCompletion(progressBar))
         {
            DependencyObject animationElement = GetAnimationElement(progressBar);
            if (animationElement != null)
            {
               if (progressBar.Value == progressBar.Maximum)
                  animationElement.SetCurrentValue(UIElement.VisibilityProperty, Visibility.Collapsed);
               else
                  animationElement.InvalidateProperty(UIElement.VisibilityProperty);
            }
         }
         else
         {
            GetAnimationElement(progressBar)?.InvalidateProperty(UIElement.VisibilityProperty);
         }
      }

      /// <summary>
      /// Gets or sets if the animation should be disabled. 
      /// </summary>
      public static bool GetDisableAnimation(ProgressBar progressBar)
      {
         return (bool)progressBar.GetValue(DisableAnimationProperty);
      }

      /// <summary>
      /// Sets if the animation should be disabled. 
      /// </summary>
      public static void SetDisableAnimation(ProgressBar progressBar, bool value)
      {
         progressBar.SetValue(DisableAnimationProperty, value);
      }

      /// <summary>
      /// Informs the control to disable any animation.
      /// </summary>
      public static readonly DependencyProperty DisableAnimationProperty = DependencyProperty.RegisterAttached("DisableAnimation",
         typeof(bool), typeof(ProgressBarHelper), new PropertyMetadata(OnDisableAnimationChanged));

      /// <summary>
      /// Called when the <see cref="DisableAnimationProperty"/> property has been changed.
      /// </summary>
      private static void OnDisableAnimationChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
      {
         if (!(obj is ProgressBar progressBar))
            return;

         bool disable = (bool)e.NewValue;
         if (disable)
            progressBar.Loaded += OnProgressBarLoaded;
         else
            progressBar.Loaded -= OnProgressBarLoaded;

         if (progressBar.IsLoaded)
            ReevaluateAnimationVisibility(progressBar);
      }

      /// <summary>
      /// Gets the "animation element" from the template.
      /// </summary>
      private static DependencyObject GetAnimationElement(ProgressBar progressBar)
      {
         ControlTemplate template = progressBar.Template;
         if (template == null)
            return null;

         // Only a template containing an element named PART_GlowRect is affected; any other
         // template yields null and the helpers do nothing.
         return template.FindName("PART_GlowRect", progressBar) as DependencyObject;
      }

      /// <summary>
      /// Gets the mid point of the progress bar.
      /// </summary>
      public static double? GetMidPoint(ProgressBar progressBar)
      {
         return (double?)progressBar.GetValue(MidPointProperty);
      }

      /// <summary>
      /// Sets the mid point of the progress bar.
      /// </summary>
      public static void SetMidPoint(ProgressBar progressBar, double? value)
      {
         progressBar.SetValue(MidPointProperty, value);
      }

      public static readonly DependencyProperty MidPointProperty = DependencyProperty.RegisterAttached("MidPoint",
         typeof(double?), typeof(ProgressBarHelper), new PropertyMetadata(null, OnMidPointChanged));

      /// <summary>
      /// Called when the <see cref="MidPointProperty"/> property has been changed.
      /// </summary>
      private static void OnMidPointChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
      {
         if (!(obj is ProgressBar progressBar))
            return;

         double? newValue = (double?)e.NewValue;

         // Always detaching first keeps at most one SizeChanged handler, whatever sequence of
         // values is set.
         progressBar.SizeChanged -= OnProgressBarSizeChanged;
         if (newValue != null)
            progressBar.SizeChanged += OnProgressBarSizeChanged;

         // Colours are recomputed even when the mid point becomes null. CreateBrush then returns
         // null, so the foreground and background return to their original values.
         UpdateColors(progressBar);
      }

      /// <summary>
      /// Called when the ProgressBar's size has been changed.
      /// </summary>
      private static void OnProgressBarSizeChanged(object sender, SizeChangedEventArgs e)
      {
         if (!(sender is ProgressBar progressBar))
            return;

         UpdateColors(progressBar);
      }

      /// <summary>
      /// Gets the mid point gradient width of the progress bar.
      /// </summary>
      public static double? GetMidPointGradientWidth(ProgressBar progressBar)
      {
         return (double?)progressBar.GetValue(MidPointGradientWidthProperty);
      }

      /// <summary>
      /// Sets the mid point gradient width of the progress bar.
      /// </summary>
      public static void SetMidPointGradientWidth(ProgressBar progressBar, double? value)
      {
         progressBar.SetValue(MidPointGradientWidthProperty, value);
      }

      /// <summary>
      /// Informs the control to have a gradient of a certain width around the <see cref="MidPointProperty"/>. 
      /// </summary>
      public static readonly DependencyProperty MidPointGradientWidthProperty = DependencyProperty.RegisterAttached("MidPointGradientWidth", typeof(double?), typeof(ProgressBarHelper), new PropertyMetadata(null, OnMidPointGradientWidthChanged));

      /// <summary>
      /// Called when the <see cref="MidPointGradientWidthProperty"/> property has been changed.
      /// </summary>
      private static void OnMidPointGradientWidthChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
      {
         if (obj is ProgressBar progressBar)
            UpdateColors(progressBar);
      }

      /// <summary>
      /// Determinate the pixel position of the colors.
      /// </summary>
      private static void UpdateMidPoint(ProgressBar progressBar)
      {
         double? point = GetMidPoint(progressBar);
         if (point is null)
            return;

         double mid = point.Value;
         // A zero range would divide by zero, so the previous ActualMidPoint is kept.
         double length = progressBar.Maximum - progressBar.Minimum;
         if (length == 0)
            return;

         // Pixel offset along the width. For example, Minimum 0, Maximum 100, MidPoint 25 on a 200
         // px bar gives 50.
         SetActualMidPoint(progressBar, progressBar.ActualWidth * (TranslateValue(progressBar, mid) - progressBar.Minimum) / length);
      }

      /// <summary>
      /// Builds a hard or soft two-colour split at the mid point. Returns null when no mid point is
      /// set or the range is empty.
      /// </summary>
      private static Brush CreateBrush(ProgressBar progressBar, Color colorBefore, Color colorAfter)
      {
         double? point = GetMidPoint(progressBar);
         if (point is null)
            return null;

         double mid = point.Value;
         double length = progressBar.Maximum - progressBar.Minimum;
         if (length == 0)
            return null;

         GradientStopCollection stops;
         point = GetMidPointGradientWidth(progressBar);
         if (point is null)
         {
            // Two stops at the same offset make a sharp edge. For example, a mid of 75 on 0..100
            // gives a switch at 0.75.
            double relativeMid = (TranslateValue(progressBar, mid) - progressBar.Minimum) / length;

            stops = new GradientStopCollection
            {
               new GradientStop(colorBefore, 0),
               new GradientStop(colorBefore, relativeMid),
               new GradientStop(colorAfter, relativeMid),
               new GradientStop(colorAfter, 1)
            };
         }
         else
         {
            double midGradient = point.Value;
            // The gradient width is applied on each side of the mid point in value units. For
            // example, a mid of 50 with width 10 on 0..100 blends from 0.4 to 0.6. Offsets are not
            // clamped.
            double gradientStart = (TranslateValue(progressBar, mid - midGradient) - progressBar.Minimum) / length;
            double gradientEnd = (TranslateValue(progressBar, mid + midGradient) - progressBar.Minimum) / length;

            stops = new GradientStopCollection
            {
               new GradientStop(colorBefore, 0),
               new GradientStop(colorBefore, gradientStart),
               new GradientStop(colorAfter, gradientEnd),
               new GradientStop(colorAfter, 1)
            };
         }

         // Absolute mapping ties offsets to the bar's full length, not to the filled indicator's
         // size, so the split stays at the same place as the value grows.
         return new LinearGradientBrush(stops)
         {
            // Required to render a pixel perfect split
            MappingMode = BrushMappingMode.Absolute,
            StartPoint = new Point(0, 0),
            EndPoint = progressBar.Orientation == Orientation.Horizontal
               ? new Point(progressBar.ActualWidth, 0)
               : new Point(0, progressBar.ActualHeight),
         };
      }

      /// <summary>
      /// Updates the background and foreground of the given progress bar.
      /// </summary>
      private static void UpdateColors(ProgressBar progressBar)
      {
         // ActualMidPoint is updated first; SetColors does not read it, but both use the same
         // size.
         UpdateMidPoint(progressBar);
         SetColors(progressBar, true);
         SetColors(progressBar, false);
      }

      private static void SetColors(ProgressBar progressBar, bool background)
      {
         // Before layout the size is zero, and an absolute brush would collapse, so this waits for
         // SizeChanged.
         if (progressBar.ActualWidth == 0 || progressBar.ActualHeight == 0)
            return;

         double length = progressBar.Maximum - progressBar.Minimum;
         if (length == 0)
            return;

         if (background)
         {
            Color? colorBeforeMid = GetBackgroundBeforeMid(progressBar);
            // The background is replaced only when both background colours are set. Otherwise the
            // existing Background is left untouched.
            if (colorBeforeMid != null)
            {
               Color? colorAfterMid = GetBackgroundAfterMid(progressBar);
               if (colorAfterMid != null)
               {
                  Brush brush = CreateBrush(progressBar, colorBeforeMid.Value, colorAfterMid.Value);
                  if (brush != null)
                     progressBar.SetCurrentValue(Control.BackgroundProperty, brush);
                  else
                     progressBar.InvalidateProperty(Control.BackgroundProperty);
               }
            }
         }
         else
         {
            Color colorBeforeMid = GetForegroundBeforeMid(progressBar);
            Color colorAfterMid = GetForegroundAfterMid(progressBar);
            // Foreground colours always have defaults, so the foreground is always replaced once a
            // mid point exists.
            Brush brush = CreateBrush(progressBar, colorBeforeMid, colorAfterMid);
            if (brush != null)
               progressBar.SetCurrentValue(Control.ForegroundProperty, brush);
            else
               progressBar.InvalidateProperty(Control.ForegroundProperty);
         }
      }

      /// <summary>
      /// Gets the <see cref="Color"/> before the <see cref="MidPointProperty"/>.
      /// </summary>
      public static Color GetForegroundBeforeMid(ProgressBar progressBar)
      {
         return (Color)progressBar.GetValue(ForegroundBeforeMidProperty);
      }

      /// <summary>
      /// Sets the <see cref="Color"/> before the <see cref="MidPointProperty"/>.
      /// </summary>
      public static void SetForegroundBeforeMid(ProgressBar progressBar, Color value)
      {
         progressBar.SetValue(ForegroundBeforeMidProperty, value);
      }

      /// <summary>
      /// Gets the <see cref="Color"/> after the <see cref="MidPointProperty"/>.
      /// </summary>
      public static Color GetForegroundAfterMid(ProgressBar progressBar)
      {
         return (Color)progressBar.GetValue(ForegroundAfterMidProperty);
      }

      /// <summary>
      /// Sets the <see cref="Color"/> after the <see cref="MidPointProperty"/>.
      /// </summary>
      public static void SetForegroundAfterMid(ProgressBar progressBar, Color value)
      {
         progressBar.SetValue(ForegroundAfterMidProperty, value);
      }

      /// <summary>
      /// Gets the optional <see cref="Color"/> before the <see cref="MidPointProperty"/>.
      /// </summary>
      public static Color? GetBackgroundBeforeMid(ProgressBar progressBar)
      {
         return (Color?)progressBar.GetValue(BackgroundBeforeMidProperty);
      }

      /// <summary>
      /// Sets the optional <see cref="Color"/> before the <see cref="MidPointProperty"/>.
      /// </summary>
      public static void SetBackgroundBeforeMid(ProgressBar progressBar, Color? value)
      {
         progressBar.SetValue(BackgroundBeforeMidProperty, value);
      }

      /// <summary>
      /// Gets the optional <see cref="Color"/> after the <see cref="MidPointProperty"/>.
      /// </summary>
      public static Color? GetBackgroundAfterMid(ProgressBar progressBar)
      {
         return (Color?)progressBar.GetValue(BackgroundAfterMidProperty);
      }

      /// <summary>
      /// Sets the optional <see cref="Color"/> after the <see cref="MidPointProperty"/>.
      /// </summary>
      public static void SetBackgroundAfterMid(ProgressBar progressBar, Color? value)
      {
         progressBar.SetValue(BackgroundAfterMidProperty, value);
      }

      /// <summary>
      /// Informs the control to set the foreground color before the mid point.
      /// </summary>
      public static readonly DependencyProperty ForegroundBeforeMidProperty = DependencyProperty.RegisterAttached("ForegroundBeforeMid",
         typeof(Color), typeof(ProgressBarHelper), new PropertyMetadata(Color.FromScRgb(0.75f, 0, 0, 1), OnForegroundChanged));

      /// <summary>
      /// Informs the control to set the foreground color after the mid point.
      /// </summary>
      public static readonly DependencyProperty ForegroundAfterMidProperty = DependencyProperty.RegisterAttached("ForegroundAfterMid",
         typeof(Color), typeof(ProgressBarHelper), new PropertyMetadata(Color.FromScRgb(0.75f, 1, 0, 0), OnForegroundChanged));

      /// <summary>
      /// Informs the control to set the background color before the mid point.
      /// </summary>
      public static readonly DependencyProperty BackgroundBeforeMidProperty = DependencyProperty.RegisterAttached("BackgroundBeforeMid",
         typeof(Color?), typeof(ProgressBarHelper), new PropertyMetadata(null, OnBackgroundChanged));

      /// <summary>
      /// Informs the control to set the background colors after the mid point.
      /// </summary>
      public static readonly DependencyProperty BackgroundAfterMidProperty = DependencyProperty.RegisterAttached("BackgroundAfterMid",
         typeof(Color?), typeof(ProgressBarHelper), new PropertyMetadata(null, OnBackgroundChanged));

      /// <summary>
      /// Called when the <see cref="ForegroundBeforeMidProperty"/> or <see cref="ForegroundAfterMidProperty"/> property has been changed.
      /// </summary>
      private static void OnForegroundChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
      {
         if (obj is ProgressBar progressBar)
            SetColors(progressBar, false);
      }

      /// <summary>
      /// Called when the <see cref="BackgroundBeforeMidProperty"/> or <see cref="BackgroundAfterMidProperty"/> property has been changed.
      /// </summary>
      private static void OnBackgroundChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
      {
         if (obj is ProgressBar progressBar)
            SetColors(progressBar, true);
      }

      /// <summary>
      /// Gets the mid point of the given <see cref="ProgressBar"/> in physical pixels.
      /// </summary>
      public static double? GetActualMidPoint(ProgressBar progressBar)
      {
         return (double?)progressBar.GetValue(ActualMidPointProperty);
      }

      /// <summary>
      /// Sets the actual mid point of the given <see cref="ProgressBar"/> in physical pixels.
      /// </summary>
      private static void SetActualMidPoint(ProgressBar progressBar, double? value)
      {
         progressBar.SetValue(ActualMidPointProperty, value);
      }

      /// <summary>
      /// Informs the control of the mid point (in pixels).
      /// </summary>
      public static readonly DependencyProperty ActualMidPointProperty = DependencyProperty.RegisterAttached("ActualMidPoint",
         typeof(double?), typeof(ProgressBarHelper));

      /// <summary>
      /// Converts the given dB value to amplitude.
      /// </summary>
      private static double Db2Amp(double value)
      {
         // Amplitude ratio. For example, 0 dB gives 1, -20 dB gives 0.1, -40 dB gives 0.01.
         return System.Math.Pow(10, value / 20);
      }

      /// <summary>
      /// Gets the dB value of the given value.
      /// </summary>
      private static double GetDbValue(ProgressBar progressBar, double value)
      {
         // We're always translating from dB to amp when setting the value
         double minAmp = Db2Amp(progressBar.Minimum);
         double maxAmp = Db2Amp(progressBar.Maximum);
         double length = maxAmp - minAmp;

         if (length == 0)
            return 0;

         // But because the values are not linear, the "proposed" scale has to be converted to the actual scale
         double scale = (progressBar.Maximum - progressBar.Minimum) / length;

         // Maps a dB value onto the same Minimum..Maximum range, linear in amplitude. For example,
         // on -60..0, -6 dB becomes about -30.1 because its amplitude is about 0.5.
         return progressBar.Minimum + scale * (Db2Amp(value) - minAmp);
      }

      /// <summary>
      /// Translates the given value to the actual area. 
      /// </summary>
      private static double TranslateValue(ProgressBar progressBar, double value)
      {
         if (!GetIsDb(progressBar))
            return value;

         // When IsDb is false, values pass through unchanged.
         return GetDbValue(progressBar, value);
      }

      /// <summary>
      /// Gets if the value of the progressbar is given in dB.
      /// </summary>
      public static bool GetIsDb(ProgressBar progressBar)
      {
         return (bool)progressBar.GetValue(IsDbProperty);
      }

      /// <summary>
      /// Sets if the value of the progressbar is given in dB.
      /// </summary>
      public static void SetIsDb(ProgressBar progressBar, bool value)
      {
         progressBar.SetValue(IsDbProperty, value);
      }

      private static PropertyMetadata OldMetadata { get; set; }
      private static PropertyMetadata NewMetadata { get; set; }

      /// <summary>
      /// Informs the control that the value of the progressbar has to be set in dB. 
      /// </summary>
      public static readonly DependencyProperty IsDbProperty = DependencyProperty.RegisterAttached("IsDb",
         typeof(bool), typeof(ProgressBarHelper), new PropertyMetadata(OnIsDbChanged));

      /// <summary>
      /// Called when the <see cref="IsDbProperty"/> property has been changed.
      /// </summary>
      private static void OnIsDbChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
      {
         if (!(obj is ProgressBar progressBar))
            return;

         // The override is global: it affects every ProgressBar's Value for the rest of the
         // process. It is done once, and OverrideMetadata on the same type twice would throw.
         // Setting IsDb back to false does not undo it, but the coerce callback checks IsDb per
         // instance.
         if (NewMetadata == null)
         {
            OldMetadata = RangeBase.ValueProperty.GetMetadata(typeof(ProgressBar));

            // OverrideMetadata merges in the existing change callback, so ProgressBar still reacts to value changes.
            NewMetadata = new FrameworkPropertyMetadata(0d, null, OnCoerceValueCallback);

            RangeBase.ValueProperty.OverrideMetadata(typeof(ProgressBar), NewMetadata);
         }
      }

      private static object OnCoerceValueCallback(DependencyObject obj, object value)
      {
         // The original coercion, clamping to Minimum..Maximum, runs both before and after the dB
         // mapping, so the mapped value stays in range too.
         value = OldMetadata.CoerceValueCallback?.Invoke(obj, value);

         if (obj is ProgressBar progressBar
          && value is double doubleValue
          && GetIsDb(progressBar))
         {
            doubleValue = GetDbValue(progressBar, doubleValue);
            return OldMetadata.CoerceValueCallback?.Invoke(obj, doubleValue);
         }

         return value;
      }
   }
}
