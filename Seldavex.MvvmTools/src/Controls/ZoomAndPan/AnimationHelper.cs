using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Seldavex.MvvmTools.Controls.ZoomAndPan
{
  public static class AnimationHelper
  {
    /// <summary>
    /// Animates a <see cref="UIElement"/>'s DependencyProperty of type double to 
    /// the value given by <paramref name="toValue"/>.
    /// </summary>
    /// <param name="animatableElement">The UIElement that has the DependencyProperty to be animated.</param>
    /// <param name="dependencyProperty">The DependencyProperty to animate.</param>
    /// <param name="toValue">The value to animate the property to.</param>
    /// <param name="animationDurationSeconds">The animation duration in seconds.</param>
    public static void StartAnimation(UIElement animatableElement,
                                      DependencyProperty dependencyProperty,
                                      double toValue,
                                      double animationDurationSeconds)
    {
      StartAnimation(animatableElement, dependencyProperty, toValue, animationDurationSeconds, null);
    }

    /// <summary>
    /// Animates a <see cref="UIElement"/>'s DependencyProperty of type double to 
    /// the value given by <paramref name="toValue"/>.
    /// </summary>
    /// <param name="animatableElement">The UIElement that has the DependencyProperty to be animated.</param>
    /// <param name="dependencyProperty">The DependencyProperty to animate.</param>
    /// <param name="toValue">The value to animate the property to.</param>
    /// <param name="animationDurationSeconds">The animation duration in seconds.</param>
    /// <param name="completedEvent">EventHandler which is fired when the animation completes</param>
    public static void StartAnimation(UIElement animatableElement,
                                      DependencyProperty dependencyProperty,
                                      double toValue,
                                      double animationDurationSeconds,
                                      EventHandler completedEvent)
    {
      // The property must hold a double, or the cast throws. GetValue returns the current animated
      // value, so restarting mid-animation starts from where the property is now.
      double fromValue = (double)animatableElement.GetValue(dependencyProperty);

      DoubleAnimation animation = new DoubleAnimation() {
        From = fromValue,
        To = toValue,
        Duration = TimeSpan.FromSeconds(animationDurationSeconds)
      };

      // The Completed handler has to be attached before Freeze, because a frozen timeline cannot
      // be changed.
      animation.Completed += (sender, e) => {
        // The final animated value is copied into the local value before the animation is removed.
        // If the order were reversed, the property would snap back to its value from before the
        // animation.
        animatableElement.SetValue(dependencyProperty, animatableElement.GetValue(dependencyProperty));
        CancelAnimation(animatableElement, dependencyProperty);

        if (completedEvent != null)
          completedEvent(sender, e);
      };

      animation.Freeze();
      animatableElement.BeginAnimation(dependencyProperty, animation);
    }

    /// <summary>
    /// Cancels any animation running on <paramref name="dependencyProperty"/>.
    /// </summary>
    /// <param name="animatableElement">The UIElement that has the DependencyProperty to be animated.</param>
    /// <param name="dependencyProperty">The DependencyProperty to animate.</param>
    public static void CancelAnimation(UIElement animatableElement, DependencyProperty dependencyProperty)
    {
      // Passing null removes the animation, and the property returns to its base value.
      animatableElement.BeginAnimation(dependencyProperty, null);
    }
  }
}
