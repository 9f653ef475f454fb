/*
 * Payload describing a card to print. The constructor copies app, printer, product and language
 * values from settings, and IsTest starts false. The caller fills in the message, styling,
 * recipients and image data.
 */
using System.Collections.Generic;

namespace Cards.Common.Models
{
	public class PrintJob
	{
		public PrintJob( ISettings settings )
		{
			IsTest = false;

			// With null settings the copied values stay at their defaults, which are null strings
			// and zero ids.
			if ( settings != null )
			{
				AppId = settings.AppId;
				AppVersion = settings.AppVersion;
				AppPlatform = settings.AppPlatform;

				PrinterId = settings.PrinterId;
				ProductId = settings.ProductId;
				LangId = settings.LangId;
			}
		}

		/// <summary>
		/// App, language and product values have private setters, so only the constructor sets
		/// them, while PrinterId and IsTest stay public.
		/// </summary>
		public string AppId { get; private set; }

		public string AppVersion { get; private set; }

		public string AppPlatform { get; private set; }

		public bool IsTest { get; set; }

		public int PrinterId { get; set; }

		public string LangId { get; private set; }

		public int ProductId { get; private set; }

		public string BorderThickness { get; set; }

		public string BorderBrush { get; set; }

		public string Login { get; set; }

		public string Password { get; set; }

		[System.Obsolete]
		public Recipient Recipient { get; set; }

		public IList<Recipient> Recipients { get; set; }

		public string Text { get; set; }

		public string FontFamily { get; set; }

		public string FontSize { get; set; }

		public string TextAlignment { get; set; }

		public string ImageData { get; set; }

		public string PreviewFrontData { get; set; }

		public string PreviewBackData { get; set; }
	}
}
