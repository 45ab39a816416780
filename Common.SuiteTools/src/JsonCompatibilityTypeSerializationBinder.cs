/*
 * Redirects type names found in JSON to replacement types registered in Map, and falls back to
 * Json.NET's default binding otherwise.
 */
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

#nullable disable
namespace Common.SuiteTools
{
  public class JsonCompatibilityTypeSerializationBinder : DefaultSerializationBinder
  {
    public override Type BindToType(string assemblyName, string typeName)
    {
      if (this.Map == null)
        return base.BindToType(assemblyName, typeName);
      // This is a substring test, not an equality test: the key "Audiogram" matches
      // "Foo.AudiogramV2". When several keys match, the first in dictionary enumeration order
      // wins.
      KeyValuePair<string, Type> keyValuePair = this.Map.FirstOrDefault(d => typeName.IndexOf(d.Key, StringComparison.OrdinalIgnoreCase) >= 0);
      return keyValuePair.Value != null ? keyValuePair.Value : base.BindToType(assemblyName, typeName);
    }

    public Dictionary<string, Type> Map { get; set; } = new Dictionary<string, Type>();
  }
}
