/*
 * Three creators, one per Lorvenia tympanometer model, each reporting that model's TympName as its
 * Name and building a new source of that model on each CreateImpSource call.
 */
using Common.Interfaces.Core.Impedance;
using Hardware.Impedance.VelraVel;

/// <summary>
/// Creates the source of one tympanometer model for the impedance hardware manager.
/// </summary>
public class ImpSourceCreator202 : IImpSourceCreator
{
    public virtual string Name => Lorvenia202ImpSource.TympName;

    /// <summary>
    /// Nothing is cached, so every call yields a separate source object.
    /// </summary>
    public virtual IImpSource CreateImpSource() => new Lorvenia202ImpSource();
}

public class ImpSourceCreator302 : IImpSourceCreator
{
    public virtual string Name => Lorvenia302ImpSource.TympName;

    public virtual IImpSource CreateImpSource() => new Lorvenia302ImpSource();
}

public class ImpSourceCreator102C : IImpSourceCreator
{
    public virtual string Name => Lorvenia102CImpSource.TympName;

    public virtual IImpSource CreateImpSource() => new Lorvenia102CImpSource();
}
