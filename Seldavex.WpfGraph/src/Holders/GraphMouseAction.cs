/*
 * Binds one mouse button, or a pair of buttons, and a press or release direction to a command. A
 * caller passes each mouse button event and its direction to Handle. Handle compares them with
 * ButtonDirection, MouseButton and optionally SecondMouseButton, and runs Action with
 * CommandParameter when they match. With a second button set, the pair is checked against live
 * button states; otherwise only the changed button counts, and SingleButton can require that no
 * other button is held.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Seldavex.WpfGraph.Holders
{
   public class GraphMouseAction:FrameworkElement
   {
      public static readonly DependencyProperty ButtonDirectionProperty= DependencyProperty.Register(
         "ButtonDirection", typeof(ButtonDirection),typeof(GraphMouseAction),new UIPropertyMetadata());
      public ButtonDirection ButtonDirection
      {
         get=>(ButtonDirection)GetValue(ButtonDirectionProperty);
         set=>SetValue(ButtonDirectionProperty,value);
      }

      /// <summary>
      /// When unset, MouseButton holds MouseButton.Left, the enum's zero value.
      /// </summary>
      public static readonly DependencyProperty MouseButtonProperty = DependencyProperty.Register(
         "MouseButton", typeof(MouseButton), typeof(GraphMouseAction), new UIPropertyMetadata());
      public MouseButton MouseButton
      {
         get=>(MouseButton)GetValue(MouseButtonProperty);
         set=> SetValue(MouseButtonProperty,value);
      }

      /// <summary>
      /// Null selects single-button handling; any value switches Handle to the paired-button
      /// branch.
      /// </summary>
      public static readonly DependencyProperty SecondMouseButtonProperty = DependencyProperty.Register(
         nameof(SecondMouseButton), typeof(MouseButton?), typeof(GraphMouseAction), new PropertyMetadata(default(MouseButton?)));
      public MouseButton? SecondMouseButton
      {
         get => (MouseButton?) GetValue(SecondMouseButtonProperty);
         set => SetValue(SecondMouseButtonProperty, value);
      }


      public static readonly DependencyProperty SingleButtonProperty = DependencyProperty.Register(
         nameof(SingleButton), typeof(bool),typeof(GraphMouseAction), new PropertyMetadata(default(bool)));
      public bool SingleButton
      {
         get=>(bool)GetValue(SingleButtonProperty);
         set=>SetValue(SingleButtonProperty,value);
      }

      public static readonly DependencyProperty ActionProperty = DependencyProperty.Register(
         "Action", typeof(System.Windows.Input.ICommand),typeof(GraphMouseAction),new         UIPropertyMetadata());
      public System.Windows.Input.ICommand Action
      {
         get=>(System.Windows.Input.ICommand)GetValue(ActionProperty);
         set=>SetValue(ActionProperty,value);
      }

      public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
         nameof(CommandParameter), typeof(object),typeof(GraphMouseAction), new PropertyMetadata(default(object)));
      public object CommandParameter
      {
         get => GetValue(CommandParameterProperty);
         set => SetValue(CommandParameterProperty, value);
      }



      /// <summary>
      /// Maps a MouseButton value to the matching state on the event; values outside the five known
      /// buttons count as not pressed.
      /// </summary>
      private bool IsPressed(MouseEventArgs args,MouseButton button)
      {
         switch (button)
         {
            case MouseButton.Left:
               return args.LeftButton==MouseButtonState.Pressed;
            case MouseButton.Right:
               return args.RightButton==MouseButtonState.Pressed;
            case MouseButton.Middle:
               return args.MiddleButton==MouseButtonState.Pressed;
            case MouseButton.XButton1:
               return args.XButton1==MouseButtonState.Pressed;
            case MouseButton.XButton2:
               return args.XButton2==MouseButtonState.Pressed;
            default:
               return false;
         }
      }


/// <summary>
      /// Returns if only one button was pressed
      /// </summary>
      private bool IsSingleButton(MouseEventArgs args,MouseButton button)
      {
         // The given button itself may be pressed or not; only other held buttons fail the test.
         // An action on Left returns false while Right is held, and a Left release with nothing
         // else held returns true.
         if (args.LeftButton==MouseButtonState.Pressed && button!=MouseButton.Left)
            return false;

         if (args.RightButton==MouseButtonState.Pressed && button!=MouseButton.Right)
            return false;

         if (args.MiddleButton==MouseButtonState.Pressed && button!=MouseButton.Middle)
            return false;

         if (args.XButton1==MouseButtonState.Pressed && button!=MouseButton.XButton1)
            return false;

         if (args.XButton2==MouseButtonState.Pressed && button!=MouseButton.XButton2)
            return false;

         return true;
      }

      /// <summary>
      /// Returns if the event was handled
      /// </summary>
      public bool Handle(MouseButtonEventArgs args,ButtonDirection buttonDirection)
      {
         // Two buttons
         if (SecondMouseButton!=null)
         {
            // The direction must match, and the event must come from one of the two buttons.
            if (buttonDirection!=ButtonDirection)
               return false;

            if ((args.ChangedButton== MouseButton) || (args.ChangedButton == SecondMouseButton.Value))
            {
               if (ButtonDirection==ButtonDirection.Down)
               {
                  // On press both must be down, so the command runs when the second button goes
                  // down while the first is still held.
                  if (IsPressed(args,MouseButton) && IsPressed(args,SecondMouseButton.Value))
                     Action?.Execute(CommandParameter);
               }
               else
               {
                  // On release the changed button is already up, so this fires when one of the
                  // pair is let go while the other is still held.
                  if (IsPressed(args,MouseButton) || IsPressed(args,SecondMouseButton.Value))
                     Action?.Execute(CommandParameter);
               }
            }

            // This branch reports false even when the command ran, so the caller carries on as if
            // the event were unhandled.
            return false;
         }

         if (args.ChangedButton!=MouseButton)
            return false;

         if (buttonDirection!=ButtonDirection)
            return false;

         // A missing command ends handling with false before the single-button test.
         if (Action==null)
            return false;


         // Extra held buttons block the command only when SingleButton is set.
         if (SingleButton && !IsSingleButton(args,MouseButton))
            return false;

         Action.Execute(CommandParameter);
         // Only this path returns true: button, direction, command and single-button test all
         // matched.
         return true;
      }

   }

}
