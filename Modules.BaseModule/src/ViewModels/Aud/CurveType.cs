namespace Modules.BaseModule.ViewModels.Aud
{
    /// <summary>
    /// Kinds of curve, with Undefined as the zero default value.
    /// </summary>
    public enum CurveType
    {
        Undefined = 0,
        Ac,
        Bc,
        Mcl,
        Ucl
    }
}
