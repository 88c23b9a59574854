/*
 * Base exception for the library, marked Serializable so it can be marshaled. The constructor
 * taking SerializationInfo rebuilds it on deserialization, and GetObjectData only defers to
 * Exception.
 */
using System;
using System.Runtime.Serialization;

namespace MelteTro.API.Exceptions {
    [Serializable]
    public class APIException: Exception {        
        public APIException(string message): base(message) {        
        }

        public APIException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
