/*
 * Defines two serializable exceptions for a C++ module that fails to load. ModuleLoadException
 * wraps a message and an inner exception; ModuleLoadExceptionHandlerException adds a nested
 * exception, raised after the primary one, which it saves into and restores from SerializationInfo
 * under the key "NestedException" and prints after the primary exception in ToString.
 */
using System;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;
using msclr;
namespace CrtImplementationDetails
{
    [Serializable]
    internal class ModuleLoadException : Exception
    {
		public ModuleLoadException(String 	message , Exception innerException)
		: base(message, innerException)
		{
		}

        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        protected ModuleLoadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public ModuleLoadException(string message) :base(message)
        {
           
        }
    }

    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads back the value GetObjectData stores under the same key, so the two key strings
            // must match.
            NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
        }

         /// <summary>
         /// Placeholders are {0} type, {1} message, {2} inner exception and {3} nested exception,
         /// in the order ToString passes them.
         /// </summary>
         const string formatString 
				= "\n{0}: {1}\n--- Start of primary"
				+" exception ---\n{2}\n--- End of "
				+"primary exception ---\n\n--- "
				+"Start of nested exception ---\n{3}\n--- End of "
				+"nested exception ---\n";

        public ModuleLoadExceptionHandlerException(string message, 
												   Exception innerException,
                                                   Exception nestedException) :
            base(message, innerException)
        {
            NestedException = nestedException;  
        }

        public Exception NestedException
		{
            get {return nestedException;}
            set {nestedException = value;}
        }

        Exception nestedException;
    
        public override string ToString()
        {
            // A null message, inner or nested exception prints as an empty string, so the start
            // and end markers still appear with empty bodies.
            return string.Format(formatString,
                this.GetType(),
                Message == null ? string.Empty : Message,
                InnerException == null ? string.Empty : InnerException.ToString(),
                NestedException == null ? string.Empty : NestedException.ToString());
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Stored with the declared type Exception so the deserializing constructor can cast it
            // back.
            info.AddValue("NestedException", NestedException, typeof(Exception));
        }
    }
}
