/*
 * Exception for connection and configuration errors; LocalicateServiceResult takes the server's
 * localized text and falls back to the service result's own string when that text is null, empty
 * or whitespace.
 */
using System;
using System.Runtime.Serialization;
using Opc.Ua;

namespace ELREVIA.OpcUaClientEditor.Domain {
    [Serializable]
    public class ClientException : Exception {
        public ClientException(string message) : base(message) {
        }


        public ClientException(string message, Exception innerException) : base(message, innerException) {
        }

        protected ClientException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }

        public static string LocalicateServiceResult(ServiceResultException exception) {
            string? msg = exception.LocalizedText?.ToString();
            if (string.IsNullOrWhiteSpace(msg)) {
                return exception.Result.ToString();
            }

            return msg;
        }
    }
}
