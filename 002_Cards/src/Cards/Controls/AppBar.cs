using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cards.Controls
{
	public class AppBar : ContentControl
	{
		public static readonly DependencyProperty IsOpenProperty;

		// The parent the right-click handler was attached to; Parent is already null on Unloaded.
		private UIElement _parent;

		static AppBar()
		{
			// Points to the default style so the theme template for AppBar is applied.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(AppBar), new FrameworkPropertyMetadata(typeof(AppBar)));

			IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(AppBar), new PropertyMetadata(false, OnIsOpenPropertyChanged));
		}

		public AppBar()
		{
			// Keeps the bar out of keyboard focus and the tab order.
			Focusable = false;
			IsTabStop = false;
			Loaded += AppBar_Loaded;
			Unloaded += AppBar_Unloaded;
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// PART_Btn is optional. Without it, only a right-click on the parent toggles the bar.
			var btn = Template.FindName("PART_Btn", this) as Button;
			if (btn != null)
			{
				btn.Click += btn_Click;
			}
		}

		public bool IsOpen
		{
			get { return (bool)GetValue(IsOpenProperty); }
			set { SetValue(IsOpenProperty, value); }
		}

		private static void OnIsOpenPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Moves to the "Open" or "Close" visual state with transitions on every IsOpen change.
			VisualStateManager.GoToState(((AppBar)d), ((bool)e.NewValue) ? "Open" : "Close", true);
		}

		#region event handlers

		/// <summary>
		/// The parent must be a UIElement. The handler is attached on Loaded and removed on
		/// Unloaded so the parent does not keep it after removal.
		/// </summary>
		private void AppBar_Loaded(object sender, RoutedEventArgs e)
		{
			_parent = (UIElement)Parent;
			_parent.MouseRightButtonUp += Parent_Click;
		}

		private void AppBar_Unloaded(object sender, RoutedEventArgs e)
		{
			_parent.MouseRightButtonUp -= Parent_Click;
		}

		private void Parent_Click(object sender, MouseButtonEventArgs e)
		{
			IsOpen = !IsOpen;
		}

		private void btn_Click(object sender, RoutedEventArgs e)
		{
			IsOpen = !IsOpen;
		}

		#endregion
	}


}
