/*
 * Exception type for mapping failures, with the standard constructors plus the protected
 * serialization constructor that [Serializable] exceptions need to be rebuilt from serialized
 * data.
 */
using System;
using System.Runtime.Serialization;

namespace ELREVIA.OpcUaClientEditor.Datasources
{
    [Serializable]
    public class MappingException : Exception
    {
        public MappingException()
        {
        }

        public MappingException(string message) : base(message)
        {
        }

        public MappingException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected MappingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
