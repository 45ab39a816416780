/*
 * Declares an internal marker attribute, and a module-level attribute whose integer Version is
 * fixed at construction and may appear once per module.
 */
namespace Microsoft.CodeAnalysis {
    internal sealed class EmbeddedAttribute : System.Attribute { }
}
namespace System.Runtime.CompilerServices {
    [System.AttributeUsage(System.AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : System.Attribute {
        public readonly int Version;
        public RefSafetyRulesAttribute(int version) { this.Version = version; }
    }
}
