/*
 * Looks up child elements by local name while ignoring namespaces, giving the first match or null,
 * or every match in document order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NoahData
{
  public static class XElementImpExstensions
  {
    public static XElement NoahImpElement(this XElement xElement, XName xName)
    {
      return xElement.Elements().FirstOrDefault(n => n.Name.LocalName == xName.LocalName);
    }

    public static IEnumerable<XElement> NoahImpElements(this XElement xElement, XName xName)
    {
      return xElement.Elements().Where(n => n.Name.LocalName == xName.LocalName);
    }
  }
}
