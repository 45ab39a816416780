/*
 * Finds direct child elements by local name with the namespace ignored, so one lookup matches any
 * audiogram namespace variant.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NoahData
{
  public static class XElementAudExstensions
  {
    public static XElement NoahAudElement(this XElement xElement, XName xName)
    {
      // Returns null when no child matches.
      return xElement.Elements().FirstOrDefault(n => n.Name.LocalName == xName.LocalName);
    }

    public static IEnumerable<XElement> NoahAudElements(this XElement xElement, XName xName)
    {
      return xElement.Elements().Where(n => n.Name.LocalName == xName.LocalName);
    }
  }
}
