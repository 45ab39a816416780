/*
 * Adds mouse dragging to a graph element positioned by graph coordinates. When Draggable allows a
 * direction, the child's mouse down, move and up events are hooked. Mouse down captures the mouse
 * and records how far the cursor is from the element's screen position. Mouse move turns the
 * cursor back into graph coordinates, clamps them to MinX..MaxX and MinY..MaxY, and writes X and
 * Y. Mouse up releases capture. IsDraggable is a boolean shortcut for Draggable, and three
 * optional delegates report drag start and end, report each move, and can rewrite a proposed
 * position before it is applied.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using Seldavex.WpfGraph.Enums;

namespace Seldavex.WpfGraph
{
    /// <summary>
    /// Is a UIElement that positions inside the graph based on a graph x and y coordinate.
    /// So for example you can provide a custom target pointer to a curve.
    ///
    /// Has the ClipGeometry option within the graph. Allows the element to be dragable.
    /// </summary>
    [ContentProperty("Content")] // Allows content without x:Content xaml tag
    public class GraphContent : GraphElement, INotifyPropertyChanged
    {
        #region Dependency Properties

        public static readonly DependencyProperty DraggableProperty;
        public static readonly DependencyProperty IsDraggableProperty;


        public static readonly DependencyProperty DragEventActionProperty;
        public static readonly DependencyProperty DragMoveActionProperty;
        public static readonly DependencyProperty DragPreviewMoveActionProperty;

        #endregion Dependency Properties


        #region Private Fields

        /// <summary>
        /// Makes DragEventAction fire once at the start and once at the end of a drag, even if
        /// mouse down arrives again during a drag.
        /// </summary>
        private bool m_isBeingDragged;

        /// <summary>
        /// Screen-pixel offset from the cursor to the element at press time; keeping it stops the
        /// element from jumping so its anchor sits under the cursor. Only the enabled axes are
        /// updated.
        /// </summary>
        private double m_diffX;
        private double m_diffY;

        #endregion Private Fields

        #region Constructor

        static GraphContent()
        {
            // Defaults to None, so no mouse handlers are hooked until a direction is set.
            DraggableProperty = DependencyProperty.Register(nameof(Draggable), typeof(DragDirection), typeof(GraphContent),
                new PropertyMetadata(DragDirection.None, OnDraggablePropertyChangedCallback));

            IsDraggableProperty = DependencyProperty.Register(nameof(IsDraggable), typeof(bool), typeof(GraphContent),
                new PropertyMetadata(false, OnIsDraggablePropertyChangedCallback));

            DragEventActionProperty = DependencyProperty.Register(nameof(DragEventAction), typeof(Action<bool, Point>), typeof(GraphContent));
            DragMoveActionProperty = DependencyProperty.Register(nameof(DragMoveAction), typeof(Action<Point>), typeof(GraphContent));
            // The preview delegate gets the proposed x and y (null for an axis not being dragged)
            // and returns null to accept them, or a pair whose non-null members are used instead.
            DragPreviewMoveActionProperty = DependencyProperty.Register(nameof(DragPreviewMoveAction), typeof(Func<double?, double?, (double?, double?)?>), typeof(GraphContent));
        }


        private static void OnDraggablePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs agrs)
        {
            // Without a child there is nothing to hook; the Child setter calls UpdateDraggable
            // once a child is set.
            if (!(dependencyObject is GraphContent graphContent) || graphContent.Child == null)
                return;

            graphContent.UpdateDraggable();
        }

        public DragDirection Draggable
        {
            get => (DragDirection)GetValue(DraggableProperty);
            set => SetValue(DraggableProperty, value);
        }

        private static void OnIsDraggablePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs agrs)
        {
            if (!(dependencyObject is GraphContent graphContent))
                return;

            // Writing Draggable runs its own callback, and UpdateDraggable then runs again; that
            // is harmless because handlers are removed before being added. Setting Draggable
            // directly does not change IsDraggable.
            graphContent.Draggable = (bool)agrs.NewValue ? DragDirection.All : DragDirection.None;
            graphContent.UpdateDraggable();
        }


        public bool IsDraggable
        {
            get => (bool)GetValue(IsDraggableProperty);
            set => SetValue(IsDraggableProperty, value);
        }

        private void UpdateDraggable()
        {
            if (Child == null)
                return;

            if (Draggable != DragDirection.None)
            {
                // Removing before adding keeps each handler subscribed once, however often this
                // runs.
                Child.MouseDown -= OnChildMouseDown;
                Child.MouseMove -= OnChildMouseMove;
                Child.MouseUp -= OnChildMouseUp;

                Child.MouseDown += OnChildMouseDown;
                Child.MouseMove += OnChildMouseMove;
                Child.MouseUp += OnChildMouseUp;
            }
            else
            {
                // Turning dragging off ends any drag in progress by releasing capture and
                // resetting the flag, without calling DragEventAction.
                Child.ReleaseMouseCapture();

                Child.MouseDown -= OnChildMouseDown;
                Child.MouseMove -= OnChildMouseMove;
                Child.MouseUp -= OnChildMouseUp;

                m_isBeingDragged = false;
            }
        }

        public Action<bool, Point> DragEventAction
        {
            get => (Action<bool, Point>)GetValue(DragEventActionProperty);
            set => SetValue(DragEventActionProperty, value);
        }

        public Action<Point> DragMoveAction
        {
            get => (Action<Point>)GetValue(DragMoveActionProperty);
            set => SetValue(DragMoveActionProperty, value);
        }

        public Func<double?, double?, (double?, double?)?> DragPreviewMoveAction
        {
            get => (Func<double?, double?, (double?, double?)?>)GetValue(DragPreviewMoveActionProperty);
            set => SetValue(DragPreviewMoveActionProperty, value);
        }


        private void OnChildMouseDown(object sender, MouseButtonEventArgs args)
        {
            Child.CaptureMouse();

            var point = args.GetPosition(Parent as IInputElement);

            // Draggable is tested as bit flags, so each axis is handled on its own.
            if ((Draggable & DragDirection.X) != 0)
                m_diffX = m_screenX - point.X;

            if ((Draggable & DragDirection.Y) != 0)
                m_diffY = m_screenY - point.Y;

            if (!m_isBeingDragged)
            {
                m_isBeingDragged = true;

                // Drag start is reported with the current graph coordinates, before any movement.
                DragEventAction?.Invoke(true, new Point(X, Y));
            }

            // Marks the press as handled so it is not passed on to elements further up.
            args.Handled = true;
        }

        private void OnChildMouseUp(object sender, MouseButtonEventArgs args)
        {
            Child.ReleaseMouseCapture();

            if (m_isBeingDragged)
            {
                m_isBeingDragged = false;
                DragEventAction?.Invoke(false, new Point(X, Y));
            }
        }

        private void OnChildMouseMove(object sender, MouseEventArgs args)
        {
            // The move handler stays hooked while hovering, so moves outside a drag, or with no
            // graph to convert coordinates, are ignored.
            if (!m_isBeingDragged || Graph == null)
                return;

            var point = args.GetPosition(Parent as IInputElement);

            double? newX = null, newY = null;
            if ((Draggable & DragDirection.X) != 0)
            {
                // For example, with the element at screen x 100 and a press at 104, m_diffX is -4;
                // a cursor at 154 then gives 150, converted to graph units, plus m_offsetX (which
                // is in graph units) and then clamped to MinX..MaxX.
                newX = Graph.CalculateGraphX(point.X + m_diffX) + m_offsetX;
                // The clamp runs after the offset is added, so the final graph value stays inside
                // the range.
                if (newX < MinX)
                    newX = MinX;
                if (newX > MaxX)
                    newX = MaxX;
            }

            if ((Draggable & DragDirection.Y) != 0)
            {
                newY = Graph.CalculateGraphY(point.Y + m_diffY) + m_offsetY;
                if (newY < MinY)
                    newY = MinY;
                if (newY > MaxY)
                    newY = MaxY;
            }

            var newPosition = DragPreviewMoveAction?.Invoke(newX, newY);

            if (newPosition != null)
            {
                // When the preview returns a pair, a null member leaves that coordinate as it was
                // instead of using the proposed value; for example, (null, 5) keeps X and sets Y
                // to 5.
                if (newPosition.Value.Item1 != null)
                    X = newPosition.Value.Item1.Value;
                if (newPosition.Value.Item2 != null)
                    Y = newPosition.Value.Item2.Value;
            }
            else
            {
                if (newX != null)
                    X = newX.Value;
                if (newY != null)
                    Y = newY.Value;
            }

            // Reported after each handled move, even when the position did not change.
            DragMoveAction?.Invoke(new Point(X, Y));
        }

        public override UIElement Child
        {
            get => base.Child;
            set
            {
                if (base.Child != null)
                {
                    // Handlers are taken off the old child before it is replaced, so it no longer
                    // drags this element.
                    Child.MouseDown -= OnChildMouseDown;
                    Child.MouseUp -= OnChildMouseUp;
                    Child.MouseMove -= OnChildMouseMove;
                }

                base.Child = value;
                UpdateDraggable();
            }
        }

        #endregion Constructor
    }
}
