/*
 * Card editor state for binding: loading flag, image, front or back side, message font and
 * alignment, recipients with a current index, and an address book. Subjects push events to the
 * view, such as the card having loaded or an image or recipient being required.
 */
using System.Reactive.Subjects;
using Cards.Common.Models;
using ReactiveUI;
using Cards.Common.Tools;

namespace Cards.Common.ViewModels
{
    public interface ICardEditorViewModel
    {
        bool IsLoading { get; set; }
        Subject<bool> CardLoaded { get; } //notification

        //Image
        object Image { get; set; }
        ReactiveCommand ChangeImageCmd { get; }
        Subject<bool> OnImageRequired { get; }

        //Image rotation
        ReactiveCommand RotateCmd { get; }

        //CardObject
        CardObject CardObject { get; }
        bool CardObjectIsDirty { get; set; }

        //Front or back
        bool IsFront { get; set; }

        //Message
        Subject<bool> OnMessageFocus { get; } //Notification for the message focus event
        string MessageFontFamily { get; set; }
        double MessageFontSize { get; set; }
        /// <summary>
        /// Alignment is held as an int rather than the TextAlignment enum.
        /// </summary>
        int MessageAlignment { get; set; }

        //Recipients
        ObservableCollectionProperty<Recipient> Recipients { get; }
        int CurRecipientNum { get; set; }
        Recipient CurRecipient { get; }
        Subject<bool> OnRecipientRequired { get; }//Notify UI
        Subject<bool> OnRecipientFocus { get; }//Notify UI

        //Addresses
        AddressBook Addresses { get; }
        ReactiveCommand ContactCmd { get; }
    }
}
