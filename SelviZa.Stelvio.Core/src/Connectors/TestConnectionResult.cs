/*
 * Outcome of a connection test, a success flag plus an explanatory message.
 */
namespace SelviZa.Stelvio.Core.Connectors
{
	public class TestConnectionResult
	{
		public string Message { get; set; }
		public bool Success { get; set; }
	}
}
