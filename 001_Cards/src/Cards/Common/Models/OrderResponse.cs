/*
 * Order result that adds a print job id; one constructor hands an HttpRequestException to the
 * base.
 */
using System.Net.Http;

namespace Cards.Common.Models
{
	public class OrderResponse : BasicResponse
	{
		public int PrintJobId { get; set; }

		public OrderResponse()
		{
		}

		public OrderResponse( HttpRequestException excp ) : base( excp )
		{
		}
	}
}
