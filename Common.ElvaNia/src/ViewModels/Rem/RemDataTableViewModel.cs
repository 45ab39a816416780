/*
 * Builds the data behind an REM data table dialog and exports it as CSV. The constructor sorts the
 * given curves, targets, audiograms and extra curves by ear into one RemDataContainer per shown
 * side, with every row sampled at the same frequency list. ShowDialog shows the view with Export
 * and Close buttons. The export command walks the containers in order, writing a header line and
 * then one line per row, and asks the user where to save the file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Microsoft.Win32;
using Common.ElvaNia.Module.Views.Rem;

namespace Common.ElvaNia.Module.ViewModels.Rem
{
    public class RemDataTableViewModel : BaseViewModel
    {
        public RemSettings m_remSettings;
        /// <summary>
        /// Used when the caller passes no frequency list.
        /// </summary>
        private static readonly List<int> m_defaultFrequencies = new List<int> { 250, 500, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
        private readonly IList<int> m_frequencies = new List<int>();
        private readonly GeneralSettings m_genSettings = SuiteTools.SuiteProps.GetSetting<GeneralSettings>();
        private readonly TestId m_testId;

        private Earside m_earside;
        private IList<RemDataContainer> m_remDataContainers = new List<RemDataContainer>();



        public RemDataTableViewModel(TestId testId, IEnumerable<IRemCurveViewModel> curves, IList<ITargetCurveViewModel> targets = null, IList<Aud.Audiometry.Audiogram.AudiogramCurveViewModel> audiograms = null, IList<IRemCurveViewModel> curvesEx = null, List<int> frequencies = null, bool? useDualPlot = null)
        {

            m_remSettings = SuiteTools.SuiteProps.GetSetting<RemSettings>();
            m_testId = testId;
            // The ear shown when dual plot is off. It comes from the first curve, else from the
            // first target, extra curve or audiogram in that order, and is Right when all of them
            // are null or empty.
            Earside = curves?.FirstOrDefault()?.Earside ?? targets?.FirstOrDefault()?.Earside ?? curvesEx?.FirstOrDefault()?.Earside ?? audiograms?.FirstOrDefault()?.Earside ?? Earside.Right;
            m_frequencies = frequencies ?? m_defaultFrequencies;

            IEnumerable<Earside> sides = new[] { Earside.Right, Earside.Left };
            // An explicit useDualPlot overrides the setting. Dual plot builds Right then Left, or
            // Left first when SwitchDualGraphs is on; otherwise only the one ear is built.
            if (useDualPlot ?? GeneralRemSettings.UseDualPlot)
            {
                sides = SwitchDualGraphs ? sides.Reverse() : sides;
            }
            else
            {
                sides = new[] { Earside };
            }

            foreach (Earside earside in sides)
            {
                var rows = new List<RemDataTableRow>();

                if (curves != null)
                {
                    // Curves without frequencies are dropped, and the rest are sorted so that rows
                    // run from low to high signal level.
                    var curveList = curves.Where(c => c.Frequencies != null && c.Earside == earside).OrderBy(c => c.SignalLevel);
                    // Targets at the current level get no row.
                    var targetList = targets?.Where(t => t.Frequencies != null && t.Earside == earside && !t.IsCurrentLevel).OrderBy(t => t.InputLevel);
                    if (targetList != null && targetList.Any())
                    {
                        ITargetCurveViewModel lastTarget = null;

                        // Each curve is matched to the target whose input level is nearest its
                        // signal level, and a target's row is written just after the last curve
                        // matched to it. For example, curves at 50, 65 and 80 with targets at 55
                        // and 80 give curve 50, curve 65, target 55 and curve 80, and target 80 is
                        // added after the loop. Curves with no signal level get no row in this
                        // branch.
                        foreach (IRemCurveViewModel curve in curveList)
                        {
                            if (curve.SignalLevel != null)
                            {
                                // On an equal distance, the target with the lower input level
                                // wins, because the stable sort keeps the InputLevel order.
                                ITargetCurveViewModel cTarget = targetList.OrderBy(t => System.Math.Abs(curve.SignalLevel.Value - t.InputLevel)).FirstOrDefault();
                                if (lastTarget != cTarget)
                                {
                                    if (lastTarget != null)
                                    {
                                        rows.Add(new RemDataTableRow(lastTarget, m_frequencies));
                                    }

                                    lastTarget = cTarget;
                                }

                                rows.Add(new RemDataTableRow(curve, m_frequencies));
                            }
                        }

                        // Adds the target matched by the last curves, unless it already has a row.
                        if (lastTarget != null && !rows.Any(r => r.Curve == lastTarget))
                        {
                            rows.Add(new RemDataTableRow(lastTarget, m_frequencies));
                        }

                        // Targets that were nearest to no curve are added at the end, in input
                        // level order.
                        foreach (IRemCurveViewModel target in targetList.Except(rows.Select(r => r.Curve)))
                        {
                            rows.Add(new RemDataTableRow(target, m_frequencies));
                        }
                    }
                    else
                    {
                        // Without targets, every curve with frequencies gets a row, including
                        // curves with no signal level.
                        foreach (IRemCurveViewModel curve in curveList)
                        {
                            rows.Add(new RemDataTableRow(curve, m_frequencies));
                        }
                    }
                }

                // Audiogram rows and then extra rows always follow the curve and target rows, and
                // they are added even when no curves were passed.
                AddAudiograms(rows, earside, audiograms);
                AddEx(rows, earside, curvesEx);

                // Every container shares the same frequency list, so both sides have identical
                // columns.
                m_remDataContainers.Add(new RemDataContainer()
                {
                    TestId = m_testId, 
                    Earside = earside, 
                    RemDataTableRows = rows, 
                    Frequencies = m_frequencies
                });
            }

            ExportCommand = new Command(REMTableCSVExport);
        }


        public Earside Earside
        {
            get => m_earside;
            set => SetProperty(value, ref m_earside);
        }

        public ICommand ExportCommand { get; }

        public GeneralRemSettings GeneralRemSettings => m_remSettings.GeneralRemSettings;


        public IList<RemDataContainer> RemDataContainers
        {
            get => m_remDataContainers;
            set => SetProperty(value, ref m_remDataContainers);
        }

        /// <summary>
        /// Treated as off when the general settings are missing.
        /// </summary>
        private bool SwitchDualGraphs => m_genSettings?.SwitchDualGraphs ?? false;

        public static void ShowDialog(RemDataTableViewModel vm)
        {
            SuiteTools.SuiteProps.ShowDialog(new BaseDialogViewModel(vm)
            {
                Title = EnumLocalizationConverter.Convert(vm.m_testId),
                Buttons = new List<DialogButton>()
                {
                    new DialogButton(ButtonType.Export, vm.ExportCommand, true)
                    {
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Small = true,
                    },
                    new DialogButton(ButtonType.Close)
                    {
                        HorizontalAlignment = HorizontalAlignment.Right,
                    }
                }
            });
        }

        #region Overrides of BaseViewModel

        protected override FrameworkElement GenerateView()
        {
            return new RemDataTableView(this);
        }
        #endregion

        private void AddAudiograms(IList<RemDataTableRow> rows, Earside earside, IList<Aud.Audiometry.Audiogram.AudiogramCurveViewModel> audiograms)
        {
            if (audiograms == null)
            {
                return;
            }

            var audiogramList = audiograms.Where(a => a.Earside == earside);
            foreach (Aud.Audiometry.Audiogram.AudiogramCurveViewModel a in audiogramList)
            {
                if (a?.AudiometryCurveData != null)
                {
                    rows.Add(new RemDataTableRow(a, m_frequencies));
                }
            }
        }

        private void AddEx(IList<RemDataTableRow> rows, Earside earside, IList<IRemCurveViewModel> exCurves)
        {
            if (exCurves == null)
            {
                return;
            }

            var exList = exCurves.Where(c => c.Earside == earside);
            foreach (IRemCurveViewModel c in exList)
            {
                rows.Add(new RemDataTableRow(c, m_frequencies));
            }
        }

        private string CreateREMHeaderString(string headerText, IList<int> frequencies)
        {
            var fString = string.Join(",", frequencies);
            // Each run of characters from U+2000 to U+20FF, a range that includes the special
            // spaces and dashes of Unicode's General Punctuation block, becomes one plain space.
            headerText = Regex.Replace(headerText, "[\u2000-\u20FF]+", " ");
            // The header text is quoted and followed by the frequencies, so a header X with
            // frequencies 250, 500 and 1000 gives "X",250,500,1000.
            return "\"" + headerText + "\"," + fString;
        }

        private string CreateREMRowString(string label, IList<RemDataTableRow.RowPoint> points)
        {
            // A missing level is written as "-"; any other level is rounded to a whole number with
            // N0 in the current culture, so 12.6 becomes 13.
            var pointStrings = points.Select(p => p.Level == null ? "-" : string.Format("{0:N0}", p.Level));
            var levelString  = string.Join(",", pointStrings);
            label = Regex.Replace(label, "[\u2000-\u20FF]+", " ");
            var rowString    = "\"" + label + "\"," + levelString;

            return rowString;
        }

        private void REMTableCSVExport()
        {
            var data = new List<string>();
            var containers = RemDataContainers;
            // Containers are written one after another, each header line followed by its rows, so
            // a dual plot export holds two blocks in the same ear order as the dialog.
            foreach (var container in containers)
            {

                var headerString = CreateREMHeaderString(container.HeaderText, container.Frequencies);
                data.Add(headerString);

                foreach (RemDataTableRow row in container.RemDataTableRows)
                {
                    var rowString = CreateREMRowString(row.Label, row.Points);
                    data.Add(rowString);
                }
            }

            WriteListToCSV(data);
        }

        private void WriteListToCSV(List<string> remData )
        {
            var saveFileLocation = "";

            var dialog = new SaveFileDialog
            {
                Filter = "CSV (*.csv)|*.csv|All Files(*.*)|*",
                RestoreDirectory = true,
            };

            // ShowDialog returns true only when the user confirms a file; on cancel the path stays
            // empty and nothing is written.
            if (dialog.ShowDialog() == true)
            {
                saveFileLocation = dialog.FileName;
            }


            if (!string.IsNullOrWhiteSpace(saveFileLocation))
            {
                try
                {
                    // Encoding.UTF8 writes a byte order mark before the text.
                    File.WriteAllLines(saveFileLocation, remData, Encoding.UTF8);
                }
                catch (IOException ex)
                {
                    // IO and access errors are shown to the user in a message box; other
                    // exceptions are not caught here.
                    MessageBox.Show(ex.Message);
                }
                catch (System.UnauthorizedAccessException ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }


    }
}
