/*
 * Exception for serialization failures, derived from ApplicationException, whose three
 * constructors pass their arguments straight to the base.
 */
using System;

namespace Halfling.Serialization {
	public class SerializeException : ApplicationException {
		public SerializeException()
			: base() { }

		public SerializeException(string message)
			: base(message) { }

		public SerializeException(string message, Exception innerException)
			: base(message, innerException) { }
	}
}
