using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Cards.Helpers
{
	/// <summary>
	/// Represents a windows system animation helper
	/// </summary>
	public static class AnimationHelper
	{
		#region Methods

		/// <summary>
		/// Starts the animation
		/// </summary>
		/// <param name="animatableElement">UI element</param>
		/// <param name="dependencyProperty">Dependency property</param>
		/// <param name="toValue">Final value</param>
		/// <param name="animationDurationSeconds">Animation duration (in seconds)</param>
		public static void StartAnimation(UIElement animatableElement,
			DependencyProperty dependencyProperty,
			Double toValue,
			Double animationDurationSeconds)
		{
			StartAnimation(animatableElement, dependencyProperty, toValue, animationDurationSeconds, null);
		}

		/// <summary>
		/// Starts the animation
		/// </summary>
		/// <param name="animatableElement">UI element</param>
		/// <param name="dependencyProperty">Dependency property</param>
		/// <param name="toValue">Final value</param>
		/// <param name="animationDurationSeconds">Animation duration (in seconds)</param>
		/// <param name="completedEvent">The event that occurs when the animation completes</param>
		public static void StartAnimation(UIElement animatableElement,
			DependencyProperty dependencyProperty,
			Double toValue,
			Double animationDurationSeconds,
			EventHandler completedEvent)
		{
			// Animates from the current effective value, so a running animation continues
			// smoothly. The property must hold a Double, or this cast throws.
			var currentValue = (Double)animatableElement.GetValue(dependencyProperty);

			var animation = new DoubleAnimation {
				From = currentValue,
				To = toValue,
				Duration = TimeSpan.FromSeconds(animationDurationSeconds)
			};

			// The final animated value is stored as the local value before the animation is
			// removed. Without this, clearing the animation would snap the property back to its
			// old base value.
			animation.Completed += (sender,e) => {
				animatableElement.SetValue(dependencyProperty, animatableElement.GetValue(dependencyProperty));
				CancelAnimation(animatableElement, dependencyProperty);
				if (completedEvent != null)
				{
					completedEvent.Invoke(sender, e);
				}
			};

			// The Completed handler is attached before freezing, because a frozen timeline cannot
			// be modified.
			animation.Freeze();

			animatableElement.BeginAnimation(dependencyProperty, animation);
		}

		/// <summary>
		/// Cancel animation
		/// </summary>
		/// <param name="animatableElement">UI element</param>
		public static void CancelAnimation(UIElement animatableElement,
			DependencyProperty dependencyProperty)
		{
			// Passing null removes the animation, so the property shows its base value again.
			animatableElement.BeginAnimation(dependencyProperty, null);
		}

		#endregion
	}
}
