/*
 * Holds per-module rules as switch tables. They cover which ear sides get sessions; whose
 * hardware, calibration, settings or data storage a module uses; printing; fixed Guid identifiers;
 * Noah format numbers; and parsing a module list from text. Several tables map Lsm onto Rem, and
 * Tinnitus, VROA or HlsMha onto Aud. ToNoahFormat and ToLegacyNoahFormat first route through
 * DataSaveIn, so a module that saves into another gets that module's format. The read-only Guid
 * table is the only shared state.
 */
using System.Collections.Generic;
using System.Linq;

namespace Common.Interfaces.Enums
{
  public static class ModuleIdExtensions
  {
    /// <summary>
    /// Modules with one combined session get Both, and modules tested per ear get Left and Right.
    /// HlsMha and Undefined get an empty array, and unlisted modules fall back to Both.
    /// </summary>
    public static IEnumerable<Earside> EarsideForSessions(this ModuleId moduleId)
    {
      switch (moduleId)
      {
        case ModuleId.Aud:
        case ModuleId.Tinnitus:
        case ModuleId.VNG:
        case ModuleId.VROA:
          return new[] { Earside.Both };
        case ModuleId.Rem:
        case ModuleId.Lsm:
        case ModuleId.Imp:
        case ModuleId.Hit:
        case ModuleId.Vo:
          return new[] { Earside.Left, Earside.Right };
        case ModuleId.HlsMha:
        case ModuleId.Undefined:
          return new Earside[0];
        default:
          return new[] { Earside.Both };
      }
    }

    /// <summary>
    /// This needs exactly one ear side that IsDualSide accepts. The two-ear modules and the
    /// empty-array modules both return false.
    /// </summary>
    public static bool IsSingleSessionPerEarside(this ModuleId moduleId)
    {
      var earsides = EarsideForSessions(moduleId).ToList();
      return earsides.Count == 1 && earsides[0].IsDualSide();
    }

    public static bool LoadOldSession(this ModuleId moduleId)
    {
      return moduleId != ModuleId.Aud;
    }

    /// <summary>
    /// VNG, Undefined and unlisted modules return Undefined. Lsm uses Rem, and HlsMha, Tinnitus and
    /// VROA use Aud.
    /// </summary>
    public static ModuleId HardwareNeeded(this ModuleId moduleId)
    {
      switch (moduleId)
      {
        case ModuleId.Aud: return ModuleId.Aud;
        case ModuleId.Rem:
        case ModuleId.Lsm: return ModuleId.Rem;
        case ModuleId.Hit: return ModuleId.Hit;
        case ModuleId.HlsMha: return ModuleId.Aud;
        case ModuleId.Tinnitus: return ModuleId.Aud;
        case ModuleId.VROA: return ModuleId.Aud;
        case ModuleId.Undefined:
        case ModuleId.VNG:
        default: return ModuleId.Undefined;
      }
    }

    /// <summary>
    /// Unlike HardwareNeeded, the default here returns the module itself, so Hit, Imp, VNG and
    /// Undefined map to themselves.
    /// </summary>
    public static ModuleId CalibrationNeeded(this ModuleId moduleId)
    {
      switch (moduleId)
      {
        case ModuleId.Lsm: return ModuleId.Rem;
        case ModuleId.HlsMha:
        case ModuleId.Tinnitus:
        case ModuleId.VROA: return ModuleId.Aud;
        default: return moduleId;
      }
    }

    /// <summary>
    /// Returns null rather than an empty list when a module has no dependency, so callers must
    /// check for null.
    /// </summary>
    public static List<ModuleId> DependsOn(this ModuleId moduleId)
    {
      switch (moduleId)
      {
        case ModuleId.Hit:
        case ModuleId.Lsm: return new List<ModuleId>(1) { ModuleId.Rem };
        case ModuleId.Tinnitus:
        case ModuleId.VROA: return new List<ModuleId>(1) { ModuleId.Aud };
        default: return null;
      }
    }

    /// <summary>
    /// Only Tinnitus is redirected here. VROA and HlsMha stay themselves, unlike in
    /// CalibrationNeeded.
    /// </summary>
    public static ModuleId Actual(this ModuleId moduleId)
    {
      switch (moduleId)
      {
        case ModuleId.Tinnitus: return ModuleId.Aud;
        default: return moduleId;
      }
    }

    public static ModuleId StoreSettingsIn(this ModuleId moduleId)
    {
      switch (moduleId)
      {
        case ModuleId.Lsm: return ModuleId.Rem;
        default: return moduleId;
      }
    }

    public static bool CanPrint(this ModuleId moduleId)
    {
      return moduleId != ModuleId.Undefined && moduleId != ModuleId.HlsMha;
    }

    public static ModuleId PrintAs(this ModuleId moduleId)
    {
      switch (moduleId)
      {
        case ModuleId.HlsMha: return ModuleId.Aud;
        default: return moduleId;
      }
    }

    /// <summary>
    /// VROA can print with an Aud or a VROA template. Every other module needs a template of its
    /// own module, so HlsMha fails an Aud template here even though PrintAs maps it to Aud.
    /// </summary>
    public static bool CanPrint(this ModuleId moduleId, ModuleId templateModuleId)
    {
      if (moduleId == ModuleId.VROA)
        return templateModuleId == ModuleId.Aud || templateModuleId == ModuleId.VROA;
      return moduleId == templateModuleId;
    }

    public static ModuleId DataSaveIn(this ModuleId moduleId)
    {
      switch (moduleId)
      {
        case ModuleId.Lsm: return ModuleId.Rem;
        default: return moduleId;
      }
    }

    public static ModuleId DataToModule(this ModuleId moduleId)
    {
      switch (moduleId)
      {
        case ModuleId.Tinnitus: return ModuleId.Aud;
        default: return moduleId;
      }
    }

    /// <summary>
    /// Undefined has no entry. Guid parsing ignores case, so the upper-case VNG value parses like
    /// the others.
    /// </summary>
    private static readonly Dictionary<ModuleId, System.Guid> EnumGuidDictionary = new Dictionary<ModuleId, System.Guid>
    {
      {ModuleId.Aud, new System.Guid("3ccd6889-9294-4976-9c8b-3ee7163214c8")},
      {ModuleId.Rem, new System.Guid("16c5cc84-60a9-4974-b153-71651dd38ac3")},
      { ModuleId.Lsm, new System.Guid("aa240bfc-ba00-4c37-9116-25e4c6609fb0") },
      { ModuleId.Hit, new System.Guid("298afecb-7791-4c74-83c7-915ff59ba74c") },
      { ModuleId.Imp, new System.Guid("afab9535-79e2-45a8-96e9-6f102da0b92c") },
      { ModuleId.Vo, new System.Guid("01be50e4-9689-4b80-a507-500976a1f25d") },
      { ModuleId.HlsMha, new System.Guid("fc64fcc1-8e46-42f0-9dc2-6bb10fdec904") },
      { ModuleId.Tinnitus, new System.Guid("65a94b85-7c0e-4286-8842-a1eed888e9d2") },
      { ModuleId.VROA, new System.Guid("fb6b3054-2228-4d24-b7d1-1573ab8510f7") },
      { ModuleId.VNG, new System.Guid("8A36AC2F-DF9C-46AA-9A42-9FFE71CE91C7") },
    };
    /// <summary>
    /// This scans the pairs rather than indexing the dictionary. An unlisted module gets the
    /// default Guid instead of an exception.
    /// </summary>
    public static System.Guid GetGuidFromEnum(this ModuleId moduleId)
    {
      return EnumGuidDictionary.FirstOrDefault(x => x.Key == moduleId).Value;
    }

    /// <summary>
    /// An unknown Guid gives default(ModuleId), the enum's zero value.
    /// </summary>
    public static ModuleId GetEnumFromGUID(this System.Guid moduleGuid)
    {
      return EnumGuidDictionary.FirstOrDefault(x => x.Value == moduleGuid).Key;
    }

    /// <summary>
    /// Lsm, VNG, HlsMha and Undefined throw ArgumentException here, whereas ToNoahFormat maps Lsm
    /// to Rem first.
    /// </summary>
    public static short[] SupportedNoahFormats(this ModuleId moduleId)
    {
      switch (moduleId)
      {
        case ModuleId.Aud:
        case ModuleId.VROA: return new short[] { 502, 500 };
        case ModuleId.Rem:
        case ModuleId.Hit: return new short[] { 500 };
        case ModuleId.Imp: return new short[] { 501, 500 };
        case ModuleId.Tinnitus: return new short[] { 0, 500 };
        case ModuleId.Vo: return new short[] { 0 };
        default: throw new System.ArgumentException();
      }
    }

    /// <summary>
    /// Returns null for modules without convertible formats.
    /// </summary>
    public static short[] ConvertibleNoahFormats(this ModuleId moduleId)
    {
      switch (moduleId)
      {
        case ModuleId.Aud:
        case ModuleId.Rem:
        case ModuleId.Imp:
        case ModuleId.Hit:
        case ModuleId.VROA: return new short[] { 200, 100 };
        default: return null;
      }
    }

    /// <summary>
    /// compatible swaps Aud's, VROA's and Imp's own number for 500. For example, Lsm goes through
    /// DataSaveIn to Rem and returns 500.
    /// </summary>
    public static short ToNoahFormat(this ModuleId moduleId, bool compatible = false)
    {
      switch (moduleId.DataSaveIn())
      {
        case ModuleId.Aud:
        case ModuleId.VROA: return compatible ? (short)500 : (short)502;
        case ModuleId.Rem: return 500;
        case ModuleId.Hit: return 500;
        case ModuleId.Imp: return compatible ? (short)500 : (short)501;
        case ModuleId.Tinnitus: return 500;
        case ModuleId.Vo: return 0;
        default: throw new System.ArgumentException();
      }
    }

    /// <summary>
    /// Uses the same DataSaveIn routing, so Lsm gets Rem's 200. Unlisted modules throw.
    /// </summary>
    public static short ToLegacyNoahFormat(this ModuleId moduleId)
    {
      switch (moduleId.DataSaveIn())
      {
        case ModuleId.Aud:
        case ModuleId.VROA:
        case ModuleId.Rem:
        case ModuleId.Hit: return 200;
        case ModuleId.Imp: return 100;
        case ModuleId.Tinnitus: return 500;
        case ModuleId.Vo: return 0;
        default: throw new System.ArgumentException();
      }
    }

    /// <summary>
    /// Splits on commas and semicolons, parses each piece case-insensitively and removes
    /// duplicates, keeping first-seen order; for example, "aud;Rem,AUD" gives [Aud, Rem]. Any piece
    /// that fails to parse, including the empty piece in "Aud,,Rem", makes the whole call return
    /// null, or rethrows when canThrow is set.
    /// </summary>
    public static IList<ModuleId> ParseModules(this string text, bool canThrow = false)
    {
      if (!string.IsNullOrEmpty(text))
      {
        string[] modules = text.Split(',', ';');
        if (modules != null && modules.Length > 0)
        {
          try
          {
            return modules.Select(s => (ModuleId)System.Enum.Parse(typeof(ModuleId), s, true)).Distinct()?.ToList();
          }
          catch
          {
            if (canThrow)
              throw;
          }
        }
      }
      return null;
    }
  }
}
