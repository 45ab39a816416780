/*
 * Three DslReug choices, each labelled in views by an angle of 0°, 45° or 90°.
 */
namespace Common.Config.TestSettings.Rem.Fitting
{
    public enum DslReugType
    {
        [global::Common.Config.Attributes.Label("0°")]
        SF0,
        [global::Common.Config.Attributes.Label("45°")]
        SF45,
        [global::Common.Config.Attributes.Label("90°")]
        SF90
    }
}
