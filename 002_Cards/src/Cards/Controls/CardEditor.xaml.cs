/*
 * Drives a card editor: the front shows a photo inside a zoom-and-pan control, and the back holds
 * a message box and recipient address fields. The constructor places fixed decorations, hooks
 * mouse and focus handlers and sets up autocomplete. InitViewModel must run after ViewModel is
 * assigned, because it reads ViewModel at once and subscribes to its observables. Panning and
 * wheel zoom write the visible image region back to CardObject.ImageRect and mark it dirty, and
 * InitZoom restores that region when an image loads. CountryChanged reorders and shows the address
 * boxes to match the current recipient's country.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using Cards.Common;
using Cards.Common.Helpers;
using Cards.Common.Models;
using Cards.Common.ViewModels;
using Cards.Models;
using SolneVo.Controls;
using ReactiveUI;
using Rect = System.Windows.Rect;
using AddressBook = Cards.Common.Models.AddressBook;
using CardObject = Cards.Models.CardObject;
using Thickness = System.Windows.Thickness;
using UserControl = System.Windows.Controls.UserControl;

namespace Cards.Controls
{
    public partial class CardEditor : UserControl
    {
        /// <summary>
        /// A typed view of DataContext: it is null while DataContext is unset, and the cast throws
        /// if DataContext holds another type.
        /// </summary>
        public ICardEditorViewModel ViewModel
        {
            get { return (ICardEditorViewModel)DataContext; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Read once from the global service provider; only the border width is used.
        /// </summary>
        private readonly ISettings _settings;

        public CardEditor()
        {
            InitializeComponent();

            _settings = ServiceProvider.Current.GetService<ISettings>();

            // Each position and height is converted to pixels by UnitHelper and rounded so the
            // edges land on whole pixels.
            Canvas.SetLeft(StampRect, Math.Round(UnitHelper.ConvertToPixels(10.5, 96)));
            Canvas.SetTop(StampRect, Math.Round(UnitHelper.ConvertToPixels(0.7, 96)));
            StampRect.Height = Math.Round(UnitHelper.ConvertToPixels(2.6, 96));

            Canvas.SetLeft(VerticalLine, Math.Round(UnitHelper.ConvertToPixels(7.5, 96)));
            Canvas.SetTop(VerticalLine, Math.Round(UnitHelper.ConvertToPixels(2, 96)));
            VerticalLine.Height = Math.Round(UnitHelper.ConvertToPixels(11, 96));

            // The same converted border width is applied to all four sides.
            frontBorder.BorderThickness = new Thickness(
                Math.Round(UnitHelper.ConvertToPixels(_settings.BorderWidthInCentimeters, 96)),
                Math.Round(UnitHelper.ConvertToPixels(_settings.BorderWidthInCentimeters, 96)),
                Math.Round(UnitHelper.ConvertToPixels(_settings.BorderWidthInCentimeters, 96)),
                Math.Round(UnitHelper.ConvertToPixels(_settings.BorderWidthInCentimeters, 96)));

            // Setup events
            zoomBox.MouseLeftButtonDown += zoomBox_MouseLeftButtonDown;
            zoomBox.MouseLeftButtonUp += zoomBox_MouseLeftButtonUp;
            zoomBox.MouseMove += zoomBox_MouseMove;
            zoomBox.MouseWheel += zoomBox_MouseWheel;
            // Preview (tunneling) events are used so press and release positions are recorded even
            // when a child such as zoomBox handles the bubbling events.
            frontLayout.PreviewMouseLeftButtonDown += frontLayout_MouseLeftButtonDown;
            frontLayout.PreviewMouseLeftButtonUp += frontLayout_MouseLeftButtonUp;
            messageTextBox.GotFocus += messageTextBox_GotFocus;
            addressLayout.GotFocus += addressLayout_GotFocus;

            // Each query is wrapped in Observable.Return, so it yields one lazily enumerated
            // result set at once instead of an asynchronous search.
            rcpNameTextBox.AutoCompleteQueryResultProvider = new AutoCompleteQueryResultProvider(
                q => Observable.Return(SearchInAddressBook(q.Term)));

            rcpCountryTextBox.AutoCompleteQueryResultProvider = new AutoCompleteQueryResultProvider(
                q => Observable.Return(SearchInCountries(q.Term)));
        }

        /// <summary>
        /// Each call adds a new set of subscriptions. The image is loaded first because
        /// ObservableForProperty reports only later changes, not the current value.
        /// </summary>
        public void InitViewModel()
        {
            LoadImageFromViewModel();

            ViewModel
                .ObservableForProperty(x => x.Image)
                .Subscribe(_ => LoadImageFromViewModel());

            ViewModel
                .ObservableForProperty(x => x.IsFront)
                .Subscribe(_ =>
                {
                    // Passing false jumps straight to the state without playing visual
                    // transitions.
                    if (ViewModel.IsFront)
                    {
                        VisualStateManager.GoToState(this, "flipFront", false);
                    }
                    else
                    {
                        VisualStateManager.GoToState(this, "flipBack", false);
                    }
                });

            ViewModel
                .ObservableForProperty(x => x.MessageAlignment)
                .Subscribe(_ =>
                {
                    // Maps the view model's alignment enum to WPF's by member name; for example,
                    // Center becomes "Center" and parses to Center. When no WPF member has that
                    // name, TryParse fails, resets the out value to its default, and the text
                    // falls back to Left.
                    var newAlignment = System.Windows.TextAlignment.Left;
                    Enum.TryParse(Enum.GetName(typeof(Common.TextAlignment), ViewModel.MessageAlignment), out newAlignment);
                    messageTextBox.TextAlignment = newAlignment;
                });

            ViewModel
                .OnImageRequired
                .Subscribe(_ =>
                {
                    // Turns the choose-image prompt and its icon red to flag that an image is
                    // needed.
                    chooseImgTextBlock.Foreground = new SolidColorBrush(Colors.Red);
                    chooseImgIcon.Foreground = new SolidColorBrush(Colors.Red);
                });

            ViewModel
                .RotateCmd
                .Subscribe(async _ =>
                {
                    // Requires Image to be a BitmapSource and CardObject to be a
                    // Cards.Models.CardObject. The rotated bitmap is stored on the card before
                    // Image is replaced, and replacing Image fires the Image subscription, which
                    // reloads the control and reruns zoom setup.
                    ViewModel.IsLoading = true;

                    var bitmap = ViewModel.Image as BitmapSource;

                    BitmapSource newImage = bitmap.Rotate();

                    // Replace the image on the cardObject
                    await (ViewModel.CardObject as CardObject).OpenNewPhoto(newImage);

                    ViewModel.Image = newImage;

                    ViewModel.IsLoading = false;
                });

            ViewModel
                .Recipients
                .CollectionChanged += (d, e) =>
            {
                // Any change to the recipient list updates the mailshot navigation box and moves
                // focus to the name box.
                SetMailshotNavBoxVisibility();

                rcpNameTextBox.Focus();
            };

            // The address layout is rebuilt whenever the current recipient changes or a card
            // finishes loading, because each recipient may have a different country.
            ViewModel
                .ObservableForProperty(x => x.CurRecipient)
                .Subscribe(_ => CountryChanged());

            ViewModel
                .CardLoaded
                .Subscribe(_ => CountryChanged());

            rcpNameTextBox
                .ResultSelectedObservable
                .Subscribe(res =>
                {
                    // The cast holds because the name box's provider only produces
                    // SearchAddressQueryResult. Every address field, including the country code,
                    // is copied into the current recipient before the layout is rebuilt for that
                    // country.
                    var addr = ((SearchAddressQueryResult) res).Address;
                    
                    ViewModel.CurRecipient.Name = addr.Name;
                    ViewModel.CurRecipient.Street = addr.Street;
                    ViewModel.CurRecipient.Region = addr.Region;
                    ViewModel.CurRecipient.PostalCode = addr.PostalCode;
                    ViewModel.CurRecipient.City = addr.City;
                    ViewModel.CurRecipient.CountryISO = addr.CountryISO;
                    CountryChanged();
                });

            rcpCountryTextBox
                .ResultSelectedObservable
                .Subscribe(x =>
                {
                    var res = (SearchCountryQueryResult) x;

                    // Only the ISO code is stored; the visible text is resynced when the box loses
                    // focus.
                    ViewModel.CurRecipient.CountryISO = res.Country.Code;
                    CountryChanged();
                });

            rcpCountryTextBox.LostFocus += (d, e) =>
            {
                // Resets the box to the recipient's stored Country, so typed text that was never
                // picked from the list does not stay on screen. SetCurrentValue keeps any binding
                // on TextProperty in place.
                rcpCountryTextBox.SetCurrentValue(AutoCompleteTextBox.TextProperty, ViewModel.CurRecipient.Country);
            };

            // Builds the initial address layout for the recipient already present.
            CountryChanged();
        }

        /// <summary>
        /// Raised on a plain click on the front when an image is present.
        /// </summary>
        public event EventHandler AppBarEvent;

        private Point _frontLayoutMouseDownPoint = new Point();

        private void frontLayout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _frontLayoutMouseDownPoint = e.GetPosition(frontLayout);
        }

        private void frontLayout_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a zero-length move counts as a click, so a drag of even one unit does nothing.
            // With no AppBarEvent handler attached, a click does nothing either, even when no
            // image is set.
            var diff = e.GetPosition(frontLayout) - _frontLayoutMouseDownPoint;

            // If there was no movement, it is a click so open the AppBar
            if (diff.Length == 0 && AppBarEvent != null)
            {
                // Image is null so let's open a file
                if (ViewModel.Image == null)
                {
                    // With no image, a click opens the image chooser instead of the app bar.
                    ViewModel.ChangeImageCmd.Execute(null);
                }
                else
                {
                    // Image isn't null so open the full AppBar
                    AppBarEvent.Invoke(this, EventArgs.Empty);
                }
            }
        }

        // This method uses the ZoomAboutPoint method on the ZoomAndPanControl to zoom
        // around the mouse position.
        private void zoomBox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Compute the zoom step from the wheel direction
            double factor = (e.Delta > 0) ? 0.05 : -0.05;

            // Get the mouse wheel position over the cardImage
            var imagePosition = e.GetPosition(cardImage);

            // Zoom around the position
            zoomBox.ZoomAboutPoint(zoomBox.ContentScale + factor, imagePosition);

            // Each wheel notch changes ContentScale by 0.05; for example, 1.00 becomes 1.05 on an
            // upward notch. The new visible region is then stored on the card, which is marked
            // dirty.
            ViewModel.CardObject.ImageRect = GetImageRect();
            ViewModel.CardObjectIsDirty = true;
        }

        Point _origZoomAndPanControlMouseDownPoint = new Point();
        /// <summary>
        /// The press position in image coordinates, which the pan step compares against.
        /// </summary>
        Point _origContentMouseDownPoint = new Point();
        
        private void zoomBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing the mouse keeps move and release events coming to zoomBox even when the
            // cursor leaves it.
            cardImage.Focus();
            _origZoomAndPanControlMouseDownPoint = e.GetPosition(zoomBox);
            _origContentMouseDownPoint = e.GetPosition(cardImage);
           
            zoomBox.CaptureMouse();
        }

        private void zoomBox_MouseMove(object sender, MouseEventArgs e)
        {
            // Panning only happens between press and release, while capture is held.
            if (!zoomBox.IsMouseCaptured)
            {
                return;
            }

            // Calculate where cardImage cursor to the image has moved down/left/up/right
            var cursorMoveDiff = e.GetPosition(cardImage) - _origContentMouseDownPoint;
            // Moving the offset by the cursor's displacement in image coordinates brings the
            // grabbed point back under the cursor. For example, a move of 10 units right lowers
            // ContentOffsetX by 10, so the stored press point stays valid for later moves.
            zoomBox.ContentOffsetX -= cursorMoveDiff.X;
            zoomBox.ContentOffsetY -= cursorMoveDiff.Y;
            ViewModel.CardObject.ImageRect = GetImageRect();
            ViewModel.CardObjectIsDirty = true;
        }

        private void zoomBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            zoomBox.ReleaseMouseCapture();
        }

        private void LoadImageFromViewModel()
        {
            // A null image leaves whatever was shown before.
            if (ViewModel.Image == null)
            {
                return;
            }

            var image = ViewModel.Image as BitmapSource;
            // The image is sized to its pixel dimensions, so zoomBox content units equal bitmap
            // pixels, the units stored in ImageRect.
            cardImage.Width = image.PixelWidth;
            cardImage.Height = image.PixelHeight;
            cardImage.Stretch = Stretch.Fill;
            cardImage.Source = image;

            // Invoking at Background priority lets queued higher-priority work, such as layout,
            // run before the zoom is set up.
            Dispatcher.Invoke(InitZoom, System.Windows.Threading.DispatcherPriority.Background);
        }

        private void InitZoom()
        {
            // These are explicit sizes, so they are NaN while unset, and zoom setup is then
            // skipped.
            double layoutWidth  = layout.Width;
            double layoutHeight = layout.Height;

            var image = ViewModel.Image as BitmapSource;

            if (double.IsNaN(layoutWidth) || 
                double.IsNaN(layoutHeight) || 
                image == null)
            {
                return;
            }

            // The larger ratio is the smallest scale at which the image covers both dimensions.
            // For example, a 600-unit-wide layout and a 1200-pixel-wide image give 602/1200, or
            // about 0.50.
            var xScale = (layoutWidth + 2)/image.PixelWidth;
            var yScale = (layoutHeight + 2)/image.PixelHeight;

            zoomBox.MinContentScale = Math.Max(xScale, yScale);

            // A stored region that IsEmpty reports as empty means the whole image is fitted;
            // otherwise the saved region is restored.
            if (ViewModel.CardObject.ImageRect.IsEmpty())
            {
                zoomBox.ScaleToFit();
            }
            else
            {
                zoomBox.ZoomTo(ViewModel.CardObject.ImageRect.ToWindowsRect());
            }
        }

        private Common.Models.Rect GetImageRect()
        {
            var bitmapSource = ViewModel.Image as BitmapSource;

            // A missing or zero-sized bitmap yields a default rect.
            if (bitmapSource == null || bitmapSource.PixelWidth == 0 || bitmapSource.PixelHeight == 0)
            {
                return new Common.Models.Rect();
            }

            // The casts drop fractions, so an offset of 12.7 is stored as 12.
            return new Common.Models.Rect
                {
                    X = (uint) zoomBox.ContentOffsetX,
                    Y = (uint) zoomBox.ContentOffsetY,
                    Width = (uint) zoomBox.ContentViewportWidth,
                    Height = (uint) zoomBox.ContentViewportHeight
                };
        }
        
        private void CountryChanged()
        {
            // With no recipient or no country info, the current layout is left as it is.
            Country country = null;
            if (ViewModel.CurRecipient != null)
            {
                country = ViewModel.CurRecipient.GetCountryInfo();
            }

            if (country != null)
            {
                // Make fields invisible
                foreach (var element in addressPanel.Children)
                {
                    ((UIElement) element).Visibility = Visibility.Collapsed;
                }

                // The country's field order sets both the grid row and the tab order, and fields
                // it does not list stay collapsed. For example, [Name, Street, PostalCode, City]
                // places Name in row 0 and City in row 3.
                var fields = country.GetFields();

                for (int i = 0; i < fields.Length; i++)
                {
                    var element = GetAddressElement(fields[i]);

                    Grid.SetRow(element, i);
                    element.TabIndex = i;
                    element.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Maps each address field to its text box.
        /// </summary>
        private Control GetAddressElement(AddressField field)
        {
            switch (field)
            {
                case AddressField.City:
                    return rcpCityTextBox;

                case AddressField.Country:
                    return rcpCountryTextBox;

                case AddressField.Name:
                    return rcpNameTextBox;

                case AddressField.PostalCode:
                    return rcpPostalCodeTextBox;

                case AddressField.Region:
                    return rcpRegionTextBox;

                case AddressField.Street:
                    return rcpStreetTextBox;
            }

            return null;
        }

        private void messageTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Only one of the two focus streams reports true: the other is cleared first, then
            // this one is set.
            ViewModel.OnRecipientFocus.OnNext(false);
            ViewModel.OnMessageFocus.OnNext(true);
        }

        private void addressLayout_GotFocus(object sender, RoutedEventArgs e)
        {
            ViewModel.OnMessageFocus.OnNext(false);
            ViewModel.OnRecipientFocus.OnNext(true);
        }

        private void SetMailshotNavBoxVisibility()
        {
            // The navigation box appears only when there are two or more recipients.
            mailshotNavBox.Visibility = ViewModel.Recipients.Count > 1
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private class SearchAddressQueryResult : IAutoCompleteQueryResult
        {
            public IAddress Address { get; set; }

            public string Title
            {
                // Title is the text the autocomplete list displays.
                get { return Address.Name; }
            }
        }

        private class SearchCountryQueryResult : IAutoCompleteQueryResult
        {
            public string Title
            {
                get { return Country.Name; }
            }

            public Country Country { get; set; }
        }

        private IEnumerable<IAutoCompleteQueryResult> SearchInAddressBook(string term)
        {
            // The address book is fetched again from the service provider each time the results
            // are enumerated. A name is split on commas and spaces and matches when any word
            // starts with the term, ignoring case; for example, "Hall, Ben" matches "be".
            return ServiceProvider
                .Current
                .GetService<AddressBook>()
                .Where(x => x.Name.Split(',', ' ').Any(w => w.StartsWith(term, StringComparison.OrdinalIgnoreCase)))
                .Select(x => new SearchAddressQueryResult
                {
                    Address = x
                });
        }

        private IEnumerable<IAutoCompleteQueryResult> SearchInCountries(string term)
        {
            // A term matches anywhere inside the diacritic-free name or alternate names, ignoring
            // case, and results with a higher Weight come first.
            return CountryHelper.Countries
                    .Where(x =>
                        x.NameNoDiacritics.IndexOf(term, StringComparison.OrdinalIgnoreCase) != -1 ||
                        x.AltNamesNoDiacritics.IndexOf(term, StringComparison.OrdinalIgnoreCase) != -1)
                    .OrderByDescending(x => x.Weight)
                    .Select(x => new SearchCountryQueryResult
                    {
                        Country = x
                    });
        }
    }
}
