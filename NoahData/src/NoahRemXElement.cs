/*
 * Creates elements in one fixed real-ear namespace, keeping only the local part of each given
 * name.
 */
using System.Xml.Linq;

namespace NoahData
{
  internal class NoahRemXElement : XElement
  {
    private static readonly XNamespace s_ns = "http://www.himsa.com/Measurement/RealEar";
    public NoahRemXElement(XName xName) : base(s_ns + xName.LocalName) { }
    public NoahRemXElement(XName xName, object content) : base(s_ns + xName.LocalName, content) { }
    public NoahRemXElement(XName xName, params object[] content) : base(s_ns + xName.LocalName, content) { }
    /// <summary>
    /// Only the concatenated text is kept; attributes and child element structure are dropped.
    /// </summary>
    public NoahRemXElement(XElement element) : base(s_ns + element.Name.LocalName, element.Value) { }
  }
}
