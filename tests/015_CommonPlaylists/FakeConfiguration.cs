using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Common.Interfaces.Configuration;
using Tests.CommonSuiteTools;

namespace Tests.CommonPlaylists
{
    /// <summary>
    /// An IConfiguration answering its property getters from a dictionary (null for the rest).
    /// IConfiguration names UIElement, whose assembly Mono lacks, so Create first lets that name
    /// resolve through the suite-tools tests' PresentationCoreTypeName.
    /// </summary>
    internal class FakeConfiguration : RealProxy
    {
        private readonly Dictionary<string, object> m_values;

        private FakeConfiguration(Dictionary<string, object> values) : base(typeof(IConfiguration)) { m_values = values; }

        public static IConfiguration Create(Dictionary<string, object> values)
        {
            PresentationCoreTypeName.Ensure();
            return (IConfiguration)new FakeConfiguration(values).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            m_values.TryGetValue(call.MethodName.Replace("get_", ""), out var value);
            return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
        }
    }
}
