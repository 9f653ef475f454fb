using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Cards.Controls
{
	public class AutoCompleteQuery
	{
		public AutoCompleteQuery(string term)
		{
			this.Term = term;
		}

		public string Term { get; private set; }
	}

	public class AutoCompleteQueryResultProvider
	{
		public AutoCompleteQueryResultProvider()
		{
			// The default provider returns an observable that completes with no results.
			this.GetResults = EmptyResultSet;
		}

		public AutoCompleteQueryResultProvider(Func<AutoCompleteQuery, IObservable<IEnumerable<IAutoCompleteQueryResult>>> getResults)
		{
			this.GetResults = getResults;
		}



		/// <summary>
		/// Shared by the default constructor and Empty, so both produce no results.
		/// </summary>
		private static readonly Func<AutoCompleteQuery,
			IObservable<IEnumerable<IAutoCompleteQueryResult>>> EmptyResultSet = q => Observable.Empty<IEnumerable<IAutoCompleteQueryResult>>();

		private static readonly AutoCompleteQueryResultProvider EmptyResultProvider = new AutoCompleteQueryResultProvider(EmptyResultSet);
		/// <summary>
		/// A single shared instance for when no result source is set.
		/// </summary>
		public static AutoCompleteQueryResultProvider Empty { get { return EmptyResultProvider; } }

		public Func<AutoCompleteQuery, IObservable<IEnumerable<IAutoCompleteQueryResult>>> GetResults { get; private set; }
	}
}
