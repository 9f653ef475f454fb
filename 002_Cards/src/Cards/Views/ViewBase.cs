/*
 * Page base class whose GoBack steps back only when navigation history allows it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cards.Views
{
	public class ViewBase : Page
	{
		protected virtual void GoBack(object sender, RoutedEventArgs e)
		{
			if (NavigationService.CanGoBack)
				NavigationService.GoBack();
		}
	}
}
