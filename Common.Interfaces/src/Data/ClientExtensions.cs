/*
 * Derives display values from client data. Age comes from DateOfBirth through AgeCalculator, and
 * names are built from FirstName and LastName with an optional prefix. Clone passes the copy to
 * CloneHelper.
 */
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Interfaces.Data
{
  public static class ClientExtensions
  {
    public static AgeCalculator.Age GetAge(this IClientData client)
    {
      // A missing date, or one not after DateTime.MinValue, gives null instead of an age.
      return client.DateOfBirth.HasValue && client.DateOfBirth.Value > default(System.DateTime) ?
          AgeCalculator.Calculate(client.DateOfBirth.Value) : null;
    }

    public static int? GetAgeYears(this  IClientData client)
    {
      return client.DateOfBirth.HasValue && client.DateOfBirth.Value > default(System.DateTime) ?  AgeCalculator.Calculate(client.DateOfBirth.Value).Years : (int?)null;
    }

    public static string GetFullName(this IClientData client)
    {
      if (client == null) return null;
      var name = client.FirstName;
      if (!string.IsNullOrEmpty(client.LastName))
      {
        // The space is added only when both names are present, so a single name comes back without
        // padding.
        if (!string.IsNullOrEmpty(name)) name += " ";
        name += client.LastName;
      }

      return name;
    }

    public static string GetFullName(this IClientData client, string prefix, string separator = null)
    {
      var name = client.GetFullName();
      if (!string.IsNullOrEmpty(prefix))
      {
        // The separator defaults to ": ", so prefix "Client" with name "X Y" gives "Client: X Y".
        // An empty name leaves just the prefix.
        if (!string.IsNullOrEmpty(name)) prefix += (separator ?? ": ");
        name = prefix + name;
      }
      return name;
    }


    public static IClientData Clone(this IClientData source, IClientData target)
    {
      return CloneHelper.Copy(source, target);
    }

  }
}
