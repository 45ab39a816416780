using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Common.Interfaces.Enums;
using Common.Interfaces.Symbol;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Symbol
{
    /// <summary>
    /// The symbol sets that ship with the program (folder Symbols beside it) and the one in use:
    /// the set the settings name, else the one of the current culture, else the one of highest
    /// priority.
    /// </summary>
    public class SymbolManager : PropertyChangeHelper, ISymbolManager
    {
        public const string SymbolFolder = "Symbols";

        private ISymbolSet m_currentSymbolSet;
        private BcSymbolLineTypes? m_bcSymbolLineType;

        public SymbolManager(ISymbolManagerSettings settings, IEnumerable<ISymbolSet> symbolSets)
        {
            Settings = settings;
            SymbolSets = symbolSets.OrderByDescending(s => s.Priority).ToList();
            m_bcSymbolLineType = settings?.BcSymbolLineType;
            m_currentSymbolSet = SymbolSets.FirstOrDefault(s => Path.GetFileName(s.FilePath) == settings?.SymbolSet)
                ?? SymbolSets.FirstOrDefault(s => !string.IsNullOrEmpty(s.Culture) && CultureInfo.CurrentUICulture.Name.StartsWith(s.Culture, StringComparison.OrdinalIgnoreCase))
                ?? SymbolSets.FirstOrDefault();
        }

        /// <summary>
        /// Reads the symbol set files of the folder (the program's Symbols folder by default); a
        /// file that can't be read is left out.
        /// </summary>
        public static Task<SymbolManager> LoadAsync(ISymbolManagerSettings settings, string folder = null)
        {
            folder = folder ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SymbolFolder);
            return Task.Run(() =>
            {
                var sets = new List<ISymbolSet>();
                if (Directory.Exists(folder))
                {
                    foreach (var file in Directory.GetFiles(folder, "*" + SymbolSet.FileExtension))
                    {
                        try { sets.Add(SymbolSet.Load(file)); }
                        catch (Exception) { }
                    }
                }
                return new SymbolManager(settings, sets);
            });
        }

        public ISymbolManagerSettings Settings { get; }

        public List<ISymbolSet> SymbolSets { get; }

        public ISymbolSet CurrentSymbolSet
        {
            get => m_currentSymbolSet;
            set => SetProperty(value, ref m_currentSymbolSet);
        }

        public double? DefaultSymbolSize { get; set; }

        public BcSymbolLineTypes? BcSymbolLineType
        {
            get => m_bcSymbolLineType;
            set => SetProperty(value, ref m_bcSymbolLineType);
        }

        public ISymbol GetSymbol(SymbolKey symbolKey) => GetSymbol(symbolKey, out _);

        /// <summary>
        /// A key the set lacks is looked up again without its masking/aided flags and then without
        /// its status; newKey tells the key found.
        /// </summary>
        public ISymbol GetSymbol(SymbolKey symbolKey, out SymbolKey newKey)
        {
            newKey = symbolKey;
            var symbols = m_currentSymbolSet?.Symbols;
            if (symbols == null)
                return null;
            foreach (var key in new[] { symbolKey, symbolKey & ~(SymbolKey.IsMasked | SymbolKey.IsAided | SymbolKey.HaveAltMasking), symbolKey & ~SymbolKey.StatusMask })
            {
                if (symbols.TryGetValue(key, out var symbol))
                {
                    newKey = key;
                    return symbol;
                }
            }
            return null;
        }

        public UIElement GetSymbolUI(SymbolKey symbolKey, Color? overrideColor = null, double? symbolSize = null, bool createIfNotFound = true)
        {
            var size = symbolSize ?? DefaultSymbolSize;
            var symbol = GetSymbol(symbolKey);
            if (symbol != null)
                return symbol.CreateUiElement(overrideColor, size);
            if (!createIfNotFound)
                return null;
            return new TextBlock { Text = "?", Foreground = new SolidColorBrush(overrideColor ?? Colors.Black), FontSize = size ?? 12 };
        }
    }
}
