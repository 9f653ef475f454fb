/*
 * Each keyboard edit disposes the previous query's subscription and subscribes to a new one from
 * AutoCompleteQueryResultProvider, so only results for the latest text reach Show. Show fills the
 * list with at most 20 results and opens the popup. While the popup is open, the arrows move the
 * selection. Select writes the chosen title under the _isChoosing guard, then pushes the result to
 * ResultSelectedObservable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Cards.Controls
{
	public interface IAutoCompleteQueryResult
	{
		string Title { get; }
	}

	/// <summary>
	/// A TextBox that asks its provider for results as the user types, lists their titles in a
	/// popup and pushes the one chosen (click, or arrows and Enter).
	/// </summary>
	public class AutoCompleteTextBox : TextBox
	{
		private readonly ListBox _list = new ListBox { DisplayMemberPath = "Title", MaxHeight = 200 };
		private readonly Popup _popup;
		private readonly Subject<IAutoCompleteQueryResult> _resultSelected = new Subject<IAutoCompleteQueryResult>();
		private IDisposable _query;
		/// <summary>
		/// True only while Select writes the chosen title, so OnTextChanged starts no new query for
		/// it.
		/// </summary>
		private bool _isChoosing;

		public AutoCompleteTextBox()
		{
			_popup = new Popup { Child = _list, PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false };
			_list.PreviewMouseLeftButtonUp += (s, e) => Select();
			AutoCompleteQueryResultProvider = AutoCompleteQueryResultProvider.Empty;
		}

		public AutoCompleteQueryResultProvider AutoCompleteQueryResultProvider { get; set; }

		public IObservable<IAutoCompleteQueryResult> ResultSelectedObservable
		{
			get { return _resultSelected; }
		}

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			// Only typing asks: text set by a binding or by a choice does not.
			if (_isChoosing || !IsKeyboardFocused) return;

			_query?.Dispose();
			// Results may come on any thread; Dispatcher.InvokeAsync moves Show onto the control's
			// thread.
			_query = AutoCompleteQueryResultProvider.GetResults(new AutoCompleteQuery(Text))
				.Subscribe(results => Dispatcher.InvokeAsync(() => Show(results.Take(20).ToList())));
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			if (_popup.IsOpen)
			{
				switch (e.Key)
				{
					case Key.Down:
						// From no selection (-1) Down picks the first item; at the last item it
						// stays, e.g. with 3 items index 2 stays 2.
						_list.SelectedIndex = Math.Min(_list.SelectedIndex + 1, _list.Items.Count - 1);
						e.Handled = true;
						break;
					case Key.Up:
						// Up stops at the first item, so it never clears the selection.
						_list.SelectedIndex = Math.Max(_list.SelectedIndex - 1, 0);
						e.Handled = true;
						break;
					case Key.Enter:
						// Enter is consumed only when an item was chosen; otherwise it still
						// reaches the TextBox.
						e.Handled = Select();
						break;
					case Key.Escape:
						_popup.IsOpen = false;
						e.Handled = true;
						break;
				}
			}
			base.OnPreviewKeyDown(e);
		}

		private void Show(List<IAutoCompleteQueryResult> results)
		{
			_list.ItemsSource = results;
			// Keeps the popup shut if the box lost focus while the query ran.
			_popup.IsOpen = results.Count > 0 && IsKeyboardFocused;
		}

		private bool Select()
		{
			var result = _list.SelectedItem as IAutoCompleteQueryResult;
			_popup.IsOpen = false;
			if (result == null) return false;

			// SetCurrentValue keeps the Text binding in place.
			_isChoosing = true;
			SetCurrentValue(TextProperty, result.Title);
			_isChoosing = false;
			CaretIndex = Text.Length;
			_resultSelected.OnNext(result);
			return true;
		}
	}
}
