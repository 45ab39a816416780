/*
 * Reorders the properties that Json.NET discovers so that those declared on base classes come
 * before those declared on derived classes. A shared instance is created on first access to
 * Instance and reused afterwards.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

#nullable disable
namespace Common.SuiteTools
{
  public class JsonBaseClassFirstContractResolver : DefaultContractResolver
  {
    internal static JsonBaseClassFirstContractResolver m_baseClassFirstContractResolver;

    public static JsonBaseClassFirstContractResolver Instance
    {
      get
      {
        return JsonBaseClassFirstContractResolver.m_baseClassFirstContractResolver ?? (JsonBaseClassFirstContractResolver.m_baseClassFirstContractResolver = new JsonBaseClassFirstContractResolver());
      }
    }

    protected override IList<JsonProperty> CreateProperties(
      Type type,
      MemberSerialization memberSerialization)
    {
      // Sorts by inheritance depth of the declaring type: with object→A→B, A's properties score 2
      // and B's score 3. OrderBy is stable, so properties from the same type keep Json.NET's
      // order.
      return base.CreateProperties(type, memberSerialization).OrderBy(p => JsonBaseClassFirstContractResolver.HierarchyTypes(p.DeclaringType).Count()).ToList();
    }

    /// <summary>
    /// Yields the type itself and then each base type up to System.Object, so the count equals
    /// depth plus one.
    /// </summary>
    internal static IEnumerable<Type> HierarchyTypes(Type t)
    {
      for (; t != null; t = t.BaseType)
        yield return t;
    }
  }
}
