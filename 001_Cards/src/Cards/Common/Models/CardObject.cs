/*
 * Abstract base for a greeting card that holds its message text and styling, photo crop rectangle,
 * recipients, state and dates, while subclasses supply storage (path, save, delete), photo picking
 * and loading, thumbnail download and the images used for sending. The constants name a parent
 * folder, a draft name and the three files that can be passed to GetPath.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using InPixio.Common.Helpers;

namespace Cards.Common.Models
{
	public abstract class CardObject
	{
		public const string ParentFolderName = "cards";
		public const string DraftName = "draft";

		public const string DataName = "data.json";
		public const string PhotoName = "photo.jpg";
		public const string ThumbName = "thumb.jpg";

		public enum StateEnum
		{
			Draft,
			Pending,
			Sent
		}

		/// <summary>
		/// With the default empty name this yields the card's folder; pass DataName,
		/// PhotoName or ThumbName for a file inside it.
		/// </summary>
		public abstract string GetPath( string fileName = "" );

		public abstract Task Save( bool isSendMessage = true );

		public abstract Task Delete( bool isSendMessage = true );

		public abstract void ProtectFromOverwriting();

		public abstract Task<object> OpenPhoto();

		public abstract Task<object> PhotoPicker();

		public abstract Task DownloadThumb( Uri uri );

		public abstract Task<Tuple<string, string>> GetImagesForSending( object photo );

		public abstract bool IsDraft();

		/// <summary>
		/// Defaults for a new card: 12-point message font, creation time in local time, an empty
		/// non-null recipient list and a white border.
		/// </summary>
		public CardObject()
		{
			MessageFontSize = 12.0;
			CreateDate = DateTime.Now;
			Recipients = new List<Recipient>();
			BorderBrush = "White";
		}

		public string Id { get; set; }

		public StateEnum State { get; set; }

		/// <summary>
		/// Marked obsolete, so any use raises a compiler warning; Recipients holds the list of
		/// recipients.
		/// </summary>
		[Obsolete]
		public Recipient Recipient { get; set; }

		public IList<Recipient> Recipients { get; set; }

		public string Message { get; set; }

		public string MessageFontFamily { get; set; }

		public double MessageFontSize { get; set; }

		public int MessageAlignment { get; set; }

		public Rect ImageRect { get; set; }

		public DateTime CreateDate { get; set; }

		/// <summary>
		/// Nullable, unlike CreateDate, so a card can have no sent date.
		/// </summary>
		public DateTime? SentDate { get; set; }

		public string JobId { get; set; }

		public string Ref { get; set; }

		public string BorderBrush { get; set; }
	}
}
