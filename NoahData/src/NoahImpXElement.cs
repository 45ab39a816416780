using System.Xml.Linq;

namespace NoahData
{
  /// <summary>
  /// Every element built through this type lands in the Impedance namespace, whatever namespace the
  /// supplied name carries; only its local name is kept.
  /// </summary>
  internal class NoahImpXElement : XElement
  {
    private static readonly XNamespace s_ns = "http://www.himsa.com/Measurement/Impedance";
    public NoahImpXElement(XName xName) : base(s_ns + xName.LocalName) { }
    public NoahImpXElement(XName xName, object content) : base(s_ns + xName.LocalName, content) { }
    public NoahImpXElement(XName xName, params object[] content) : base(s_ns + xName.LocalName, content) { }
    public NoahImpXElement(XElement element) : base(s_ns + element.Name.LocalName, element.Value) { }
  }
}
