/*
 * Defines two serializable exceptions that report a C++ module that failed to load.
 * ModuleLoadExceptionHandlerException also carries a second, nested exception raised while the
 * first was being handled. It saves and restores that exception under the "NestedException"
 * serialization key, and ToString prints the primary and nested exceptions in separate marked
 * sections.
 */
namespace CrtImplementationDetails
{
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.Serialization;
  using System.Security;
  using CodeContract = System.Diagnostics.Contracts.Contract;


  [Serializable]
  class ModuleLoadException : Exception
  {
    public const string Nested = "A nested exception occurred after the primary exception that caused the"
                               + " C++ module to fail to load.\n";

    protected ModuleLoadException(SerializationInfo info, StreamingContext context) :
      base(info, context)
    {}

    public ModuleLoadException(string message, Exception innerException) :
      base(message, innerException)
    {}

    public ModuleLoadException(string message) :
      base(message)
    {}

  }


  [Serializable]
  class ModuleLoadExceptionHandlerException : ModuleLoadException
  {
    /// <summary>
    /// Placeholders: {0} is the exception type, {1} the message, {2} the inner (primary) exception
    /// and {3} the nested one.
    /// </summary>
    const string formatString = "\n{0}: {1}\n" +
                                "--- Start of primary exception ---\n" +
                                "{2}\n" +
                                "--- End of primary exception ---\n" +
                                "\n" +
                                "--- Start of nested exception ---\n" +
                                "{3}\n" +
                                "--- End of nested exception ---\n";

    Exception m_nestedException;

    protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) :
      base(info, context)
    {
      // Reads the same key GetObjectData writes, so the nested exception survives a serialization
      // round trip.
      NestedException = (Exception) info.GetValue("NestedException", typeof (Exception));
      GC.KeepAlive(this);
    }

    public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) :
      base(message, innerException)
    {
      NestedException = nestedException;
    }

    public Exception NestedException
    {
      get
      {
        return m_nestedException;
      }

      set
      {
        m_nestedException = value;
      }
    }

    public override string ToString()
    {
      // A missing inner or nested exception becomes an empty string, so its section prints empty
      // rather than failing.
      var inSt = (InnerException != null) ? InnerException.ToString() : string.Empty;
      var nestSt = (NestedException != null) ? NestedException.ToString() : string.Empty;

      var args = new object[]
      {
        GetType(), (Message != null) ? Message : string.Empty,
        (inSt != null) ? inSt : string.Empty,
        (nestSt != null) ? nestSt : string.Empty
      };

      var result = string.Format(formatString, args);
      GC.KeepAlive(this);
      return result;
    }

    [SecurityCritical]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      base.GetObjectData(info, context);
      // Stored with its declared type Exception under the key that the serialization constructor
      // reads back.
      info.AddValue("NestedException", NestedException, typeof (Exception));
      GC.KeepAlive(this);
    }
  }
}
