/*
 * UI services: pick a contact as a Recipient, show a message dialog or a toast.
 */
using System.Threading.Tasks;

namespace Cards.Common.Models
{
    public interface IUIManager
    {
        Task<Recipient> ContactPicker();

        Task<MessageDialogResult> MessageDialog(string message, string leftButton, string rightButton = null, string caption = null);

        void ShowToast(string message);
    }
}
