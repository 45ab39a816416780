using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace NoahData
{
  public static class DataSetConverter
  {
    public static IDictionary<ModuleId, short> PreferredDataFormats { get; set; }

    public static short? TryGetFormat(ModuleId moduleId)
    {
      // The null-conditional makes a missing dictionary behave like a missing entry, so both give
      // null.
      if (PreferredDataFormats?.TryGetValue(moduleId, out var format) == true)
      {
        return format;
      }

      return null;
    }

    public static short GetFormat(ModuleId moduleId)
    {
      var format = TryGetFormat(moduleId);
      // Falls back to the module's default format when no preference is configured.
      return format ?? moduleId.ToNoahFormat();
    }

    /// <summary>
    /// Keeps the preferred format if the module supports it; otherwise a format at or below
    /// ToNoahFormat(true) becomes that value, and anything higher becomes the default.
    /// </summary>
    public static short GetCompatibleFormat(ModuleId moduleId)
    {
      var format = GetFormat(moduleId);
      if (moduleId.SupportedNoahFormats().Contains(format))
      {
        return format;
      }

      if (format <= moduleId.ToNoahFormat(true))
      {
        return moduleId.ToNoahFormat(true);
      }

      return moduleId.ToNoahFormat();
    }

    /// <summary>
    /// Loads one or more data sets from an XML element.
    /// <para>An XML element with the root <c>HIMSA[module]Standard</c> is expected.</para>
    /// </summary>
    /// <param name="xElement">The XML element.</param>
    /// <returns>A collection of data sets. <c>null</c> if the element type is unknown.
    /// An empty collection also indicates a failure.</returns>
    public static IEnumerable<IDataSet> LoadFromXML(XElement xElement)
    {
      // Returns null for a null element or an unrecognised root name; callers must handle null as
      // well as an empty collection.
      if (xElement == null)
      {
        return null;
      }

      switch (xElement.Name.LocalName)
      {
        case "HIMSAAudiometricStandard":
          return AudDataSetConverter.GetDataSet(xElement);

        case "HIMSARemStandard":
          return RemDataSetConverter.GetDataSet(xElement);

        case "HIMSAHitStandard":
          return HitDataSetConverter.GetDataSet(xElement);

        // Both impedance and immittance roots belong to the Imm module but are read by different
        // converters.
        case "AcousticImpedanceCompleteMeasurement":
          return ImpDataSetConverter.GetDataSet(xElement);

        case "AcousticImmittanceAssessment":
          return ImmDataSetConverter.GetDataSet(xElement);

        case "TinnitusMeasurementData":
          return TinnitusDataSetConverter.GetDataSet(xElement);

        default:
          return null;
      }
    }

    /// <summary>
    /// Loads one or more data sets from an XML string.
    /// </summary>
    /// <param name="xml">The XML string.</param>
    /// <returns>A collection of data sets. <c>null</c> if the element type is unknown.
    /// An empty collection also indicates a failure.</returns>
    public static IEnumerable<IDataSet> LoadFromXML(string xml)
    {
      if (string.IsNullOrEmpty(xml))
      {
        return null;
      }

      // XElement.Parse throws on malformed XML; only null or empty text returns null.
      return LoadFromXML(XElement.Parse(xml));
    }

    /// <summary>
    /// Loads one or more data sets from an XML stream.
    /// </summary>
    /// <param name="stream">The XML stream.</param>
    /// <returns>A collection of data sets. <c>null</c> if the element type is unknown.
    /// An empty collection also indicates a failure.</returns>
    public static IEnumerable<IDataSet> LoadFromXML(Stream stream)
    {
      if (stream == null)
      {
        return null;
      }

      // XElement.Load throws on malformed XML; exceptions are not caught here.
      return LoadFromXML(XElement.Load(stream));
    }

    public static XElement ConvertToXElement(ISession session, short? format)
    {
      switch (session.ModuleId)
      {
        case ModuleId.Aud:
          return AudDataSetConverter.GenerateXml(session, format);

        case ModuleId.Imp:
          // An explicit format 500 selects the impedance writer; with no format given, the
          // configured Imm format decides the same way.
          if(format == 500)
          {
            return ImpDataSetConverter.GenerateXml(session);
          }
          if(!format.HasValue)
          {
            if (GetFormat(ModuleId.Imp) == 500)
            {
              return ImpDataSetConverter.GenerateXml(session);
            }
          }

          return ImmDataSetConverter.GenerateXml(session);

        case ModuleId.Rem:
          return RemDataSetConverter.GenerateXml(session);

        case ModuleId.Hit:
          return HitDataSetConverter.GenerateXml(session);

        case ModuleId.Oae:
          return AudDataSetConverter.GenerateXml(session, format);

        case ModuleId.Tinnitus:
          return TinnitusDataSetConverter.GenerateXml(session);

        // Undefined yields null, so ConvertToXML returns null, while unlisted modules throw.
        case ModuleId.Undefined:
          return null;

        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Converts a measurement session object (<see cref="ISessionData"/>-based)
    /// into a stream object containing a NOAH XML standard output
    /// (e.g. with root tag <c>HIMSAAudiometricStandard</c>).
    /// </summary>
    /// <remarks>The original <see cref="ISessionData"/> object should get disposed after the transformation
    /// to allow garbage collection.</remarks>
    /// <param name="session">The session.</param>
    /// <param name="xElement">Out: Gets the xml data as XElement.</param>
    /// <returns>The xml stream. Can be <see langword="null"/> if the XML generation fails
    /// or the module data is not supported.</returns>
    public static Stream ConvertToXML(ISession session, out XElement xElement, short? format, bool omitXmlDeclaration = false)
    {
      MemoryStream stream = null;
      xElement = ConvertToXElement(session, format);
      // Generation failures surface as null without logging; only stream-writing exceptions below
      // are logged.
      if (xElement == null) return null; 

      if (stream == null)
      {
        try
        {
          stream = SaveStream(xElement, omitXmlDeclaration);
          if (stream == null)
          {
            return null;
          }
        }
        catch (Exception ex)
        {
          // The element is logged alongside the exception so the failing content can be inspected.
          ErrorLogger.Log("Noah", new string[] { ex.ToString(), xElement?.ToString() });
          return null;
        }
      }

      return stream;
    }

    public static Stream ConvertToXML(ISession session, short? format, bool omitXmlDeclaration = false)
    {
      return ConvertToXML(session, out _, format, omitXmlDeclaration);
    }

    /// <summary>
    /// Returns a stream positioned at its end; readers need to seek to the start first. Returns
    /// null only for a null element.
    /// </summary>
    private static MemoryStream SaveStream(XElement noahElement, bool omitXmlDeclaration = false)
    {
      MemoryStream stream = null;
      if (noahElement != null)
      {
        stream = new MemoryStream();

        // CloseOutput false keeps the memory stream open after the writer is disposed, so it can
        // be returned.
        var settings = new XmlWriterSettings()
        {
          Encoding = new UTF8Encoding(false), // No BOM
          CloseOutput = false,
          Indent = true,
          OmitXmlDeclaration = omitXmlDeclaration
        };

        // Disposing the writer flushes its buffer into the stream before it is returned.
        using (var writer = XmlWriter.Create(stream, settings))
        {
          noahElement.Save(writer);
        }
      }

      return stream;
    }
  }
}
