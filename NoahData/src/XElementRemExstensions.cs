/*
 * Finds direct child elements by local name with the namespace ignored; deeper descendants are not
 * searched.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NoahData
{
  public static class XElementRemExstensions
  {
    public static XElement NoahRemElement(this XElement xElement, XName xName)
    {
      return xElement.Elements().FirstOrDefault(n => n.Name.LocalName == xName.LocalName);
    }

    public static IEnumerable<XElement> NoahRemElements(this XElement xElement, XName xName)
    {
      // Yields every match in document order, or an empty sequence, not null, when none match.
      return xElement.Elements().Where(n => n.Name.LocalName == xName.LocalName);
    }
  }
}
