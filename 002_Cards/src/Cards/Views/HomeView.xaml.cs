/*
 * Code-behind for a home page with two card lists, drafts and sent, and a tutorial overlay. The
 * two lists are kept mutually exclusive: selecting in one clears the other. Draft selections are
 * mirrored into the view model's SelectedDraftCards; sent selections are not. After each change,
 * checkAppBar updates the edit button and the app bar from both lists. On first launch the page
 * shows a tutorial image, fetched remotely when a HEAD request succeeds and otherwise taken from a
 * bundled asset, then starts a storyboard.
 */
using Cards.Common;
using Cards.Common.Models;
using Cards.Common.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Cards.Views
{
	/// <summary>
	/// Interaction logic for HomeView.xaml
	/// </summary>
	public partial class HomeView : ViewBase
	{
		/// <summary>
		/// A direct cast, so a DataContext of any other type throws here; a null DataContext yields
		/// null.
		/// </summary>
		public HomeViewModel ViewModel { get { return (HomeViewModel)DataContext; } set { DataContext = value; } }

		public HomeView(HomeViewModel viewModel)
		{
			InitializeComponent();
			// This must run before LoadFirstlaunchImage, which reads HideLaunchImage and sets
			// IsTuto on the view model.
			ViewModel = viewModel;

			// Handlers
			this.newCardButton.Click += new RoutedEventHandler(newCardButton_Click);
			this.editBtn.Click += new RoutedEventHandler(editBtn_Click);
			this.draftList.MouseRightButtonUp += new MouseButtonEventHandler(cardList_MouseRightButtonUp);
			this.sentList.MouseRightButtonUp += new MouseButtonEventHandler(cardList_MouseRightButtonUp);
			this.draftList.SelectionChanged += new SelectionChangedEventHandler(draftList_SelectionChanged);
			this.sentList.SelectionChanged += new SelectionChangedEventHandler(sentList_SelectionChanged);
			this.tutoPanel.MouseUp += new MouseButtonEventHandler(tutoPanel_Click);
			// Async void: the constructor returns at the first await and does not wait for the
			// image.
			this.LoadFirstlaunchImage();
		}

		void newCardButton_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.NewCard();
		}

		void cardList_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Marking the event handled stops the right-button-up event from bubbling beyond the
			// lists.
			e.Handled = true;
		}

		void draftList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count > 0)
			{
				// Clearing the sent list raises its SelectionChanged with only removed items, so
				// it does not clear the drafts back.
				this.sentList.SelectedIndex = -1;
			}
			// The event delta is applied, removals first, so the view model's collection stays in
			// step without being rebuilt.
			foreach (HomeViewModel.CardView card in e.RemovedItems)
			{
				ViewModel.SelectedDraftCards.Remove(card);
			}
			foreach (HomeViewModel.CardView card in e.AddedItems)
			{
				ViewModel.SelectedDraftCards.Add(card);
			}
			this.checkAppBar();
		}

		void sentList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count > 0)
			{
				this.draftList.SelectedIndex = -1;
				// The sent list is limited to one item; setting SelectedItem keeps only the newly
				// added item and drops the rest.
				if (this.sentList.SelectedItems.Count > 1)
				{
					this.sentList.SelectedItem = e.AddedItems[0];
				}
			}
			this.checkAppBar();
		}

		void tutoPanel_Click(object sender, MouseButtonEventArgs e)
		{
			ViewModel.CloseTutoCmd.Execute(null);
			ViewModel.NewCard();
		}

		void editBtn_Click(object sender, RoutedEventArgs e)
		{
			HomeViewModel.CardView card = null;
			// Editing needs exactly one selected item, checked in drafts first. The card is read
			// before the selection is cleared, because clearing it nulls SelectedItem.
			if (this.draftList.SelectedItems.Count == 1)
			{
				card = (HomeViewModel.CardView)this.draftList.SelectedItem;
				this.draftList.SelectedIndex = -1;	
			}
			else if (this.sentList.SelectedItems.Count == 1)
			{
				card = (HomeViewModel.CardView)this.sentList.SelectedItem;
				this.sentList.SelectedIndex = -1;
			}

			if (card != null)
			{
				ViewModel.LoadCard(card);
			}
		}

		private void checkAppBar()
		{
			// Example: with two drafts selected, edit is disabled but the app bar stays open.
			this.editBtn.IsEnabled = this.draftList.SelectedItems.Count == 1 || this.sentList.SelectedItems.Count == 1;
			this.appBar.IsOpen = this.draftList.SelectedItems.Count > 0 || this.sentList.SelectedItems.Count > 0;
		}

		private async void LoadFirstlaunchImage()
		{
			if (ViewModel.HideLaunchImage) return;

			ViewModel.IsTuto = true;
			bool isRemoteImageLoaded = false;

			var tracker = ServiceProvider.Current.GetService<ITracker>();
			string cn = tracker.cn;
			// The remote image is tried only when the tracker's cn is empty or lacks
			// "withoutFreeCredit".
			if (String.IsNullOrEmpty(cn)
				|| !cn.Contains("withoutFreeCredit"))
			{
				try
				{
					var url = new Uri(ServiceProvider.Current.GetService<ISettings>().GetRes("FirstlaunchImage"), UriKind.Absolute);
					var req = WebRequest.Create(url);
					// The HEAD request checks that the resource answers before it is decoded. Any
					// failure is swallowed, which leaves the flag false.
					req.Method = "HEAD";
					using (await req.GetResponseAsync())
					{
						var firstlunchImgSource = new PngBitmapDecoder(url, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
						firstlaunchImg.Source = firstlunchImgSource.Frames[0];
					}

					isRemoteImageLoaded = true;
				}
				catch { }
			}

			if (!isRemoteImageLoaded)
			{
				// Fallback to the image bundled with the application.
				firstlaunchImg.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/home/firstlaunch.png"));
			}
			Storyboard b = this.FindResource("tutoImageLoadedStoryboard") as Storyboard;
			b.Begin();
		}
	}
}
