/*
 * Creates audiogram elements in a namespace held in one static field; the format-taking
 * constructor sets it and every other constructor reuses it, so the root should be built first.
 */
using System.Linq;
using System.Xml.Linq;

namespace NoahData
{
  internal class NoahAudXElement : XElement
  {
    private const string s_ns = "http://www.himsa.com/Measurement/Audiogram";
    private static XNamespace m_ns;

    internal static XNamespace SetFormat(short? format)
    {
      if (format == 500)
      {
        m_ns = s_ns; 
      }
      else
      {
        // Any format other than 500 is appended, e.g. 501 gives ".../Audiogram/501", and null
        // gives 502.
        m_ns = $"{s_ns}/{format ?? 502}";
      }

      return m_ns;
    }

    private static XNamespace NS
    {
      get => m_ns ?? SetFormat(null);
    }

    public NoahAudXElement(XName xName, short? format) : base(SetFormat(format) + xName.LocalName) { }
    public NoahAudXElement(XName xName) : base(NS + xName.LocalName) { }
    public NoahAudXElement(XName xName, object content) : base(NS + xName.LocalName, content) { }
    public NoahAudXElement(XName xName, params object[] content) : base(NS + xName.LocalName, content) { }
    /// <summary>
    /// Only this element's name is moved; child nodes keep their own names.
    /// </summary>
    public NoahAudXElement(XElement element) : base(NS + element.Name.LocalName, element.Attributes().Where(a => !a.IsNamespaceDeclaration), element.Nodes()) { }
  }
}
