/*
 * Lets WPF elements act as drag sources and drop targets through attached properties, passing one
 * object through the standard drag-and-drop pipeline. Setting DragData hooks MouseMove and
 * GiveFeedback. A left-button move posts a drag to the element's dispatcher, which wraps the data
 * under the object type's format and blocks in DragDrop.DoDragDrop until the drop ends. On the
 * target, setting DropAction or MouseDropAction hooks Drop, which reads the data back under that
 * same format and hands it to the action. The effect of the last finished drag is kept in one
 * static field shared by all elements.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class DragDropHelper
    {
        /// <summary>
        /// Setting DragData on an element subscribes its MouseMove and GiveFeedback handlers once
        /// per element.
        /// </summary>
        public static readonly DependencyProperty DragDataProperty =
            DependencyProperty.RegisterAttached("DragData", typeof(object),
                typeof(DragDropHelper), new FrameworkPropertyMetadata(null, OnDragDataPropertyChanged));

        /// <summary>
        /// Defaults to true, so an element with DragData can be dragged unless this is set or bound
        /// to false. It is checked on the mouse move and again when the posted drag runs.
        /// </summary>
        public static readonly DependencyProperty EnableDragProperty =
            DependencyProperty.RegisterAttached("EnableDrag",
                typeof(bool), typeof(DragDropHelper), new PropertyMetadata(true));

        /// <summary>
        /// The effects that the plain drag offers to DoDragDrop; defaults to None. GiveFeedback
        /// also reads it to choose the cursor.
        /// </summary>
        public static readonly DependencyProperty DragDropEffectsProperty =
            DependencyProperty.RegisterAttached("DragDropEffects",
                typeof(DragDropEffects), typeof(DragDropHelper), new PropertyMetadata(DragDropEffects.None));

        /// <summary>
        /// The cursor shown while dragging from an element whose DragDropEffects setting is exactly
        /// Copy or Move; defaults to SizeAll.
        /// </summary>
        public static readonly DependencyProperty DragCursorProperty =
            DependencyProperty.RegisterAttached("DragCursor",
                typeof(Cursor), typeof(DragDropHelper), new FrameworkPropertyMetadata(Cursors.SizeAll));

        /// <summary>
        /// Both drop properties share one change callback, so setting either one attaches the same
        /// Drop handler.
        /// </summary>
        public static readonly DependencyProperty DropActionProperty =
            DependencyProperty.RegisterAttached("DropAction",
                typeof(Action<object, DragDropEffects>),
                typeof(DragDropHelper), new FrameworkPropertyMetadata(null, OnDropCommandPropertyChanged));

        public static readonly DependencyProperty MouseDropActionProperty =
            DependencyProperty.RegisterAttached("MouseDropAction",
                typeof(Action<object, DragDropEffects, Point>),
                typeof(DragDropHelper), new FrameworkPropertyMetadata(null, OnDropCommandPropertyChanged));

        /// <summary>
        /// Static, so every element writes its drag result into this one value and a later drag
        /// overwrites an earlier one.
        /// </summary>
        private static DragDropEffects m_currentEffect = DragDropEffects.None;

        public static DragDropEffects CurrentDragDropEffect
        {
            get { return m_currentEffect; }
            set { m_currentEffect = value; }
        }

        public static object GetDragData(UIElement element)
        {
            return element.GetValue(DragDataProperty);
        }

        public static void SetDragData(UIElement element, object value)
        {
            element.SetValue(DragDataProperty, value);
        }

        public static DragDropEffects GetDragDropEffects(UIElement element)
        {
            return (DragDropEffects)element.GetValue(DragDropEffectsProperty);
        }

        public static void SetDragDropEffects(UIElement element, DragDropEffects value)
        {
            element.SetValue(DragDropEffectsProperty, value);
        }

        public static bool GetEnableDrag(UIElement element)
        {
            return (bool)element.GetValue(EnableDragProperty);
        }

        public static void SetEnableDrag(UIElement element, bool value)
        {
            element.SetValue(EnableDragProperty, value);
        }

        public static Cursor GetDragCursor(UIElement element)
        {
            return (Cursor)element.GetValue(DragCursorProperty);
        }

        public static void SetDragCursor(UIElement element, Cursor value)
        {
            element.SetValue(DragCursorProperty, value);
        }

        /// <summary>
        /// Runs on every move while the left button is held. The drag is queued on the dispatcher
        /// at Normal priority and starts after this handler returns.
        /// </summary>
        public static void OnUiElementOnMouseMove(object sender, MouseEventArgs mouseEventArgs)
        {
            // check if the left mouse drag event occurred
            var fe = sender as UIElement;
            // check if we can. (maybe binding sets it to false)
            if (fe == null || mouseEventArgs.LeftButton != MouseButtonState.Pressed || !GetEnableDrag(fe)) return;
            // With either Ctrl key held, the two-argument overload runs and offers only Move,
            // whatever the element's DragDropEffects setting is.
            if (Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                fe.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<UIElement, DragDropEffects>(DoDrag), fe,
                    DragDropEffects.Move);
            }
            else
            {
                fe.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<UIElement>(DoDrag), fe);
            }
        }

        /// <summary>
        /// Runs later from the dispatcher, so DragData and EnableDrag are read again in case they
        /// changed since the mouse move. DoDragDrop blocks until the drop ends and returns the
        /// effect the target chose.
        /// </summary>
        public static void DoDrag(UIElement uiElement)
        {
            var dragData = GetDragData(uiElement);
            if (dragData == null || !GetEnableDrag(uiElement))
                return;

            try
            {
                // The data is stored under the format named by typeof(object). OnUiElementDrop
                // reads it back with the same type, and a different format would not be found
                // there.
                CurrentDragDropEffect = DragDrop.DoDragDrop(uiElement,
                    new DataObject(typeof(object), dragData), GetDragDropEffects(uiElement));
            }
            catch (COMException c)
            {
                // A COMException from the drag loop is written to the console and swallowed, so
                // CurrentDragDropEffect keeps its earlier value.
                Console.Write(c.Message);
            }
        }

        /// <summary>
        /// Works like DoDrag but always offers Move instead of the element's setting, and stores
        /// the result in the same static field.
        /// </summary>
        private static void DoDrag(UIElement uiElement, DragDropEffects dragDropEffects)
        {
            var dragData = GetDragData(uiElement);
            if (dragData == null || !GetEnableDrag(uiElement))
                return;

            try
            {
                m_currentEffect = DragDrop.DoDragDrop(uiElement,
                    new DataObject(typeof(object), dragData), DragDropEffects.Move);
            }
            catch (COMException c)
            {
                Console.Write(c.Message);
            }
        }

        /// <summary>
        /// Removing before adding makes repeated changes idempotent. Nothing is detached when
        /// DragData becomes null; DoDrag's null check then stops any drag.
        /// </summary>
        private static void OnDragDataPropertyChanged(DependencyObject dependency, DependencyPropertyChangedEventArgs args)
        {
            var uiElement = dependency as UIElement;
            if (uiElement == null) return;
            uiElement.MouseMove -= OnUiElementOnMouseMove;
            uiElement.GiveFeedback -= OnUiElementGiveFeedback;
            uiElement.MouseMove += OnUiElementOnMouseMove;
            uiElement.GiveFeedback += OnUiElementGiveFeedback;
        }

        /// <summary>
        /// Reads the source element's configured effects, not the effect at the current pointer
        /// position. Only a setting of exactly Copy or Move shows DragCursor; a combination such as
        /// Copy | Move falls back to the system cursors. Handled stops the event from routing
        /// further.
        /// </summary>
        private static void OnUiElementGiveFeedback(object sender, GiveFeedbackEventArgs args)
        {
            var dragDropEffects = GetDragDropEffects(sender as UIElement);
            if (dragDropEffects == DragDropEffects.Copy || dragDropEffects == DragDropEffects.Move)
            {
                args.UseDefaultCursors = false;
                Mouse.SetCursor(GetDragCursor(sender as UIElement));
            }
            else
            {
                args.UseDefaultCursors = true;
            }

            args.Handled = true;
        }

        /// <summary>
        ///     Устанавливает действие, выполняемое при Drop события в UIElement
        /// </summary>
        /// <param name="element">UIElement, в котором происходит drop</param>
        /// <param name="value">Действие, выполняемое при drop</param>
        public static void SetDropAction(UIElement element, Action<object, DragDropEffects> value)
        {
            element.SetValue(DropActionProperty, value);
        }

        /// <summary>
        ///     Получает действие, выполняемое при Drop события в UIElement
        /// </summary>
        /// <param name="element">UIElement, в котором происходит drop</param>
        public static Action<object, DragDropEffects> GetDropAction(UIElement element)
        {
            return (Action<object, DragDropEffects>)element.GetValue(DropActionProperty);
        }

        /// <summary>
        ///     Устанавливает действие с параметром Point, выполняемое при Drop события в UIElement
        /// </summary>
        /// <param name="element">UIElement, в котором происходит drop</param>
        /// <param name="value">Действие, выполняемое при drop</param>
        public static void SetMouseDropAction(UIElement element, Action<object, DragDropEffects, Point> value)
        {
            element.SetValue(MouseDropActionProperty, value);
        }

        /// <summary>
        ///     Получает действие с параметром Point, выполняемое при Drop события в UIElement
        /// </summary>
        /// <param name="element">UIElement, в котором происходит drop</param>
        public static Action<object, DragDropEffects, Point> GetMouseDropAction(UIElement element)
        {
            return (Action<object, DragDropEffects, Point>)element.GetValue(MouseDropActionProperty);
        }

        /// <summary>
        /// Setting either drop action adds a single Drop handler to the element.
        /// </summary>
        private static void OnDropCommandPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var uiElement = dependencyObject as UIElement;
            if (uiElement == null) return;
            uiElement.Drop -= OnUiElementDrop;
            uiElement.Drop += OnUiElementDrop;
        }

        /// <summary>
        /// DropAction wins: when it is set, MouseDropAction is not called. Both actions get the
        /// data read under the object format and the effects the source allowed, not the effect
        /// finally chosen. MouseDropAction also gets the drop point relative to the element that
        /// originally received the event.
        /// </summary>
        private static void OnUiElementDrop(object sender, DragEventArgs dragEventArgs)
        {
            var uiElement = sender as UIElement;
            if (uiElement == null) return;
            var dropAction = GetDropAction(uiElement);
            if (dropAction != null)
            {
                dropAction.Invoke(dragEventArgs.Data.GetData(typeof(object)), dragEventArgs.AllowedEffects);
                return;
            }

            var mouseDropAction = GetMouseDropAction(uiElement);
            if (mouseDropAction == null) return;
            mouseDropAction.Invoke(dragEventArgs.Data.GetData(typeof(object)), dragEventArgs.AllowedEffects,
                dragEventArgs.GetPosition(dragEventArgs.OriginalSource as IInputElement));
        }
    }
}
