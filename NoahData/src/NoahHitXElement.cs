using System.Xml.Linq;

namespace NoahData
{
  /// <summary>
  /// Every element built through this type lands in the HearingInstrumentTest namespace, whatever namespace the
  /// supplied name carries; only its local name is kept.
  /// </summary>
  internal class NoahHitXElement : XElement
  {
    private static readonly XNamespace s_ns = "http://www.himsa.com/Measurement/HearingInstrumentTest";
    public NoahHitXElement(XName xName) : base(s_ns + xName.LocalName) { }
    public NoahHitXElement(XName xName, object content) : base(s_ns + xName.LocalName, content) { }
    public NoahHitXElement(XName xName, params object[] content) : base(s_ns + xName.LocalName, content) { }
    public NoahHitXElement(XElement element) : base(s_ns + element.Name.LocalName, element.Value) { }
  }
}
