/*
 * Exception for deserialization failures, derived from ApplicationException, whose three
 * constructors pass their arguments straight to the base.
 */
using System;

namespace Halfling.Serialization {
	public class DeserializeException : ApplicationException {
		public DeserializeException()
			: base() { }

		public DeserializeException(string message)
			: base(message) { }

		public DeserializeException(string message, Exception innerException)
			: base(message, innerException) { }
	}
}
