/*
 * Exception type for builder failures, with the standard constructors including the serialization
 * one. CompressorBuilder throws it when an archive path would fall outside the temp folder.
 */
using System;


namespace VellaTia.Builders
{
    [Serializable]
    public class BuilderException : Exception
    {
        public BuilderException() { }
        public BuilderException(string message) : base(message) { }
        public BuilderException(string message, Exception innerException) : base(message, innerException) { }
        public BuilderException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context) {}
    }
}
