/*
 * Live speech map print element that starts with MPO shown. It reuses the LSM graph, settings view
 * and clone unchanged; its constructor only sets a different name and turns ShowMpo on.
 */
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.ElvaNia.Module.Views.Aud.Audiometry.Audiogram.Curves;
using Common.Print.ViewModels.Structure;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Rem;
using Seldavex.MvvmTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Extensions;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Rem
{
  [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
  public class LsmMpoPrintElementViewModel : LsmPrintElementViewModel
  {
    public LsmMpoPrintElementViewModel()
    {
      this.Name = PrintModuleResources.LsmMpoGraphAndLegendHeader;
      this.ShowMpo = true;
    }
  }
}
