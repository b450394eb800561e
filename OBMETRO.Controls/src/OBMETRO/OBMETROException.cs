/*
 * Defines the library's own exception type, passing each constructor straight to Exception,
 * including the serialization constructor used when an instance is deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace OBMETRO {
	[Serializable()]
	public class OBMETROException: Exception {

		public OBMETROException()
			: base() {
		}

		public OBMETROException(string message)
			: base(message) {
		}

		public OBMETROException(string message, Exception inner)
			: base(message, inner) {
		}

		protected OBMETROException(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}


	}
}
