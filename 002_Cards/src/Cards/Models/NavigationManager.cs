/*
 * Handles named navigation requests by driving the main window's frame and its login popup. Home
 * and Editor change the page in the frame. Account opens the login popup on the start view it
 * needs, and Account-Close hides it. Request returns false for any name it does not handle.
 */
using Cards.Common.Models;
using Cards.Views;
using Windows=System.Windows;
using Pages=System.Windows.Controls;

namespace Cards.Models
{
    public class NavigationManager : INavigationManager
    {
        public Pages.Frame CurrentFrame
        {
            get { return ((MainWindow)Windows.Application.Current.MainWindow).mainFrame; }
        }

        public bool Request(string todo, object parameter = null)
        {
            switch (todo)
            {
                case "Home":
                    {
                        // When pages are already shown, stepping back through the whole journal
                        // returns to the first page instead of stacking a new home page. Only an
                        // empty frame gets a freshly built HomeView.
                        if (CurrentFrame.Content != null)
                        {
                            while (CurrentFrame.CanGoBack)
                                CurrentFrame.GoBack();
                        }
                        else
                        {
                            var view = new HomeView(new Common.ViewModels.HomeViewModel(ServiceProvider.Current));
                            CurrentFrame.Navigate(view);
                        }
                    }
                    break;

                case "Editor":
                    {
                        // A non-null parameter of any other type than EditorViewModel throws
                        // InvalidCastException here.
                        var view = new EditorView((Common.ViewModels.EditorViewModel)parameter);
                        CurrentFrame.Navigate(view);
                    }
                    break;

                case "Account":
                    {
                        const bool DEF_FORCE = false;
                        const int DEF_REQUESTED_CREDITS = 1; // one card

                        var login = ((MainWindow)Windows.Application.Current.MainWindow).login;
                        var force = DEF_FORCE;
                        var requestedCredits = DEF_REQUESTED_CREDITS;
                        // A bool parameter sets only force. An int, the credits a send needs, both
                        // sets them and forces it.
                        if (parameter != null)
                        {
                            if (parameter is bool)
                                force = (bool)parameter;
                            else if (parameter is int)
                            {
                                force = true;
                                requestedCredits = (int)parameter;
                            }
                        }

                        // Examples: Request("Account") shows the start view with force false and
                        // one credit, and Request("Account", 3) uses force true and three credits.
                        login.ViewModel.ShowRequiredStartView(force, requestedCredits);
                        login.IsOpen = true;
                    }
                    break;

                case "Account-Close":
                    ((MainWindow)Windows.Application.Current.MainWindow).login.IsOpen = false;
                    break;

                default:
                    return false;
            }

            return true;
        }
    }
}
