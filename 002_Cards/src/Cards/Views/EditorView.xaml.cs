/*
 * Code-behind for the card editor. It sets an EditorViewModel as DataContext and subscribes to the
 * view model's command and focus streams to open popups and to switch the command panels inside
 * the app bar. It also pushes font family, font size and border choices from list selections back
 * into the view model. A guard flag stops the font handlers from writing back while the popup is
 * being synced from the view model. Going back saves the card and disposes the view model before
 * navigation continues.
 */
#region Using directives

using Cards.Common;
using Cards.Common.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using System.Linq;
using Cards.Common.Models;
using Size = System.Windows.Size;
using Rect = Cards.Common.Models.Rect;

#endregion

namespace Cards.Views
{
    public partial class EditorView : ViewBase
    {
        /// <summary>
        /// This reads and writes DataContext, so the view model set here is also the source for the
        /// XAML bindings.
        /// </summary>
        public EditorViewModel ViewModel
        {
            get { return ((EditorViewModel)this.DataContext); }
            set { this.DataContext = value; }
        }

        public EditorView(EditorViewModel viewModel)
        {
            this.InitializeComponent();

            this.ViewModel = viewModel;
            // Before the popup opens, this preselects the entries that match the current font
            // family and size. FirstOrDefault leaves the selection null when no entry matches, for
            // example a size of 13 that is not in the list.
            ViewModel.MessageFontPopupCmd.Subscribe(_ => {
                // Raising the flag makes the SelectionChanged handlers ignore these programmatic
                // selections instead of writing them straight back.
                _ignorePropertyChanged = true;
                messageFontFamily.SelectedItem = messageFontFamily.Items.Cast<ContentControl>().FirstOrDefault(x => x.FontFamily.Source == ViewModel.MessageFontFamily);
                messageFontSize.SelectedItem = messageFontSize.Items.Cast<ContentControl>().FirstOrDefault(x => x.Content.ToString() == ViewModel.MessageFontSize.ToString());
                _ignorePropertyChanged = false;
                messageFontPopup.IsOpen = true;
            });
            viewModel.BorderPopupCmd.Subscribe(_ => borderPopup.IsOpen = true);
            ViewModel.OnPopup.Subscribe(x => MessageBox.Show(x));
            cardEditor.InitViewModel();

            ViewModel.OnMessageFocus.Subscribe(focused =>
            {
                // toggle ...
                messageCmdPanel.IsEnabled = focused;
                // Only the focused panel is shown. On losing focus the panel is disabled but keeps
                // its visibility, and the app bar closes.
                if (focused)
                {
                    messageCmdPanel.Visibility = Visibility.Visible;
                    recipientCmdPanel.Visibility = Visibility.Hidden;
                }
                appBar.IsOpen = focused;
            });

            ViewModel.OnRecipientFocus.Subscribe(focused =>
            {
                // toggle ...
                recipientCmdPanel.IsEnabled = focused;
                if (focused)
                {
                    recipientCmdPanel.Visibility = Visibility.Visible;
                    messageCmdPanel.Visibility = Visibility.Hidden;
                }
                appBar.IsOpen = focused;
            });

            borderColorList.SelectionChanged += borderColorList_SelectionChanged;
            messageFontFamily.SelectionChanged += messageFontFamily_SelectionChanged;
            messageFontSize.SelectionChanged += messageFontSize_SelectionChanged;
            tutoFrontPanel.MouseUp += tutoFrontPanel_Click;
            tutoBackPanel.MouseUp += tutoBackPanel_Click;
            cardEditor.AppBarEvent += cardEditor_AppBarEvent;
        }

        bool _ignorePropertyChanged = false;

        private void messageFontFamily_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_ignorePropertyChanged) return;
            if (ViewModel == null) return;
            var fontFamily = new FontFamily((e.AddedItems[0] as ContentControl).Content.ToString());
            ViewModel.MessageFontFamily = fontFamily.Source;
        }

        private void messageFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_ignorePropertyChanged) return;
            if (ViewModel == null) return;
            var fontSize = Convert.ToDouble((e.AddedItems[0] as ContentControl).Content);
            ViewModel.MessageFontSize = fontSize;
        }

        protected override async void GoBack(object sender, RoutedEventArgs e)
        {
            // Dispose runs only after the awaited save completes, so the view model is still
            // intact while the card is saved.
            await ViewModel.SaveCard();
            ViewModel.Dispose();
            base.GoBack(sender, e);
        }

        private void tutoFrontPanel_Click(object sender, MouseButtonEventArgs e)
        {
            ViewModel.CloseFrontTutoCmd.Execute(null);
        }

        private void tutoBackPanel_Click(object sender, MouseButtonEventArgs e)
        {
            ViewModel.CloseBackTutoCmd.Execute(null);
        }

        private void cardEditor_AppBarEvent(object sender, EventArgs e)
        {
            appBar.IsOpen = !(appBar.IsOpen);
        }

        private void borderColorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // AddedItems is empty when the selection is cleared, and returning here avoids
            // indexing into it.
            if (e.AddedItems.Count == 0) return;
            FrameworkElement element = e.AddedItems[0] as FrameworkElement;
            ViewModel.BorderBrush = element.Tag.ToString();
        }
    }
}
