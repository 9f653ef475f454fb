using System.Net.Http;

namespace Cards.Common.Models
{
    /// <summary>
    /// Status values the print service answers with.
    /// </summary>
    public static class KnownStatus
    {
        public const int ok = 1;
    }

    /// <summary>
    /// Base of the print service's answers: Status is KnownStatus.ok, or 0 with ErrMessage.
    /// </summary>
    public class BasicResponse
    {
        public int Status { get; set; }
        public string ErrMessage { get; set; }

        public BasicResponse()
        {
        }

        /// <summary>
        /// A failed response (Status 0) carrying the network or HTTP error's message.
        /// </summary>
        public BasicResponse(HttpRequestException excp)
        {
            ErrMessage = excp.Message;
        }
    }
}
