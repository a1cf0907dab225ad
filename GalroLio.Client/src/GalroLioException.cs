/*
 * Exception for client errors that carries an integer Code next to the message.
 */
using System;

namespace GalroLio.Client {
    [Serializable]
    public class GalroLioException : Exception {

        /// <summary>
        /// Code defaults to 1, and only the (code, message) constructor sets another value; every
        /// other constructor leaves it at 1.
        /// </summary>
        public int Code { get; } = 1;

        public GalroLioException() { }
        public GalroLioException(string message) : base(message) { }
        public GalroLioException(int code, string message) : base(message) => Code = code;
        public GalroLioException(string message, Exception inner) : base(message, inner) { }
        protected GalroLioException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
