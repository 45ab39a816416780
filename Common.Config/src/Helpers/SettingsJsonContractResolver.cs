using System.Linq;
using System.Reflection;
using Common.Config.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Common.Config.Helpers
{
    /// <summary>
    /// Adjusts Json.NET serialization so settings members marked DoNotSave are never written. They
    /// can still be read back when present in a file.
    /// </summary>
    public class SettingsJsonContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);

            // Passing true includes DoNotSave declared on inherited members.
            var attribute = property.AttributeProvider.GetAttributes(true).OfType<DoNotSaveAttribute>();
            if (attribute.Any())
            {
                property.ShouldSerialize = obj => false;
            }
          
            return property;
        }
    }
}
