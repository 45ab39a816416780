/*
 * Holds the rows of one ear's REM data table, along with the test and ear whose localized names
 * form its header text and the frequencies that all its rows share as columns.
 */
using System.Collections.Generic;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Converters;

namespace Common.ElvaNia.Module.ViewModels.Rem
{
  public class RemDataContainer
  {
    public Earside Earside { get; set; }

    public IList<int> Frequencies { get; set; }

    public string HeaderText => EnumLocalizationConverter.Convert(TestId, "short") + ", "
                              + EnumLocalizationConverter.Convert(Earside);

    public IList<RemDataTableRow> RemDataTableRows { get; set; }

    public TestId TestId { get; set; }
  }
}
