/*
 * Defines the exception type for HTTP failures, carrying only a message.
 */
namespace Http {
	public class HttpException : System.Exception {
		public HttpException (string message) : base (message) { }
	}
}
