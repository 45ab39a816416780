/*
 * Formats an address as text. Street lines go into one builder and city, state, zip and country
 * into another, each added through AppendPart, which puts a separator only between non-empty
 * parts. The two blocks are then joined by a comma or a line break, depending on singleLine.
 */
using System.Text;

namespace Common.Interfaces.Data
{
  public static class AddressExtensions
  {
    public static string GetFullAddress(this IAddress address, bool singleLine = false)
    {
      if (address == null) return null;
      var sb = new StringBuilder();
      var sbStreet = new StringBuilder();
      AppendPart(sbStreet, address.Address1, ", ");
      AppendPart(sbStreet, address.Address2, ", ");
      AppendPart(sb, address.City, ", ");
      AppendPart(sb, address.State, ", ");
      AppendPart(sb, address.ZipCode, " ");

      // The CountryId number is printed only when Country is empty and the id is non-zero.
      if (!AppendPart(sb, address.Country, ", ") && address.CountryId != default(long))
      {
        AppendPart(sb, address.CountryId.ToString(), ", ");
      }
      if (sb.Length > 0)
      {
        if (singleLine)
          sbStreet.Append(", ");
        else
          sbStreet.AppendLine(string.Empty);
        sbStreet.Append(sb);
      }
      return sbStreet.ToString();
    }

    internal static bool AppendPart(StringBuilder sb, string s, string separator = ", ")
    {
      if (!string.IsNullOrEmpty(s))
      {
        if (sb.Length > 0)
          sb.Append(separator);
        sb.Append(s);
        return true;
      }
      return false;
    }
  }
}
