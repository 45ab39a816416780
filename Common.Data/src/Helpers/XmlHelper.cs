using System.Text;
using System.Xml;

namespace Common.Data.Helpers
{
    /// <summary>
    /// Keeps only the characters that XML 1.0 allows, so that journal text taken from RTF can be
    /// read as XML.
    /// </summary>
    public static class XmlHelper
    {
        public static string SanitizeXmlString(string text)
        {
            if (text == null)
            {
                return null;
            }

            var sb = new StringBuilder(text.Length);
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (XmlConvert.IsXmlChar(c))
                {
                    sb.Append(c);
                }
                else if (i + 1 < text.Length && XmlConvert.IsXmlSurrogatePair(text[i + 1], c))
                {
                    sb.Append(c).Append(text[++i]);
                }
            }

            return sb.ToString();
        }
    }
}
