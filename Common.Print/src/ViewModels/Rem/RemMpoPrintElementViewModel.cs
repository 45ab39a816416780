/*
 * REM graph element that starts with MPO shown and otherwise behaves like its base, apart from its
 * name.
 */
using Common.Localization.Properties;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Rem
{
  [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
  public class RemMpoPrintElementViewModel : RemPrintElementViewModel
  {
    public RemMpoPrintElementViewModel()
    {
      this.Name = PrintModuleResources.RemMpoGraphAndLegendHeader;
      this.ShowMpo = true;
    }
  }
}
