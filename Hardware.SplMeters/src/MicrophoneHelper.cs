/*
 * Builds a frequency-to-correction table from a microphone correction file. LoadMicrophoneResponse
 * uses a rooted path directly or probes folders near the application directory, then passes the
 * path to LoadMicrophoneResponseFile, which reads it as an INI file; null means no file was found
 * or no entry parsed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Hardware.SplMeters
{
  public static class MicrophoneHelper
  {
    public static IDictionary<int, double> LoadMicrophoneResponse(string pathOrName)
      {
      if (Path.IsPathRooted(pathOrName))
        {
        return LoadMicrophoneResponseFile(pathOrName);
        }

      var root = AppContext.BaseDirectory; // where App.exe lives
      string _ProbeFile(string name)
        {
        string p;
        if (File.Exists(p = Path.Combine(root, name))) return p;
        if (File.Exists(p = Path.Combine(root, "Data", name))) return p; // если когда-то разложим в Data
        if (File.Exists(p = Path.Combine(root, "..", name))) return p; // опциональный запасной вариант
        return null;
        }

      // A name like "Mic1" is probed as "Mic1.dat" in each folder before ACCoupler.dat is tried
      // the same way; null results when neither exists.
      var path = _ProbeFile(pathOrName + ".dat") ?? _ProbeFile("ACCoupler.dat");
      return path == null ? null : LoadMicrophoneResponseFile(path);
      }


    private static IDictionary<int, double> LoadMicrophoneResponseFile(string path)
    {
      if (!File.Exists(path))
      {
        return null;
      }

      // The Corrections section only points at the data: Current names the section holding the
      // frequency lines, and Version changes how values are scaled.
      var mainSection = new IniSection(path, "Corrections");
      var version = mainSection.ReadInt("Version");
      var sectionName = mainSection.ReadString("Current");
      var section = new IniSection(path, sectionName);

      var s = section.ReadSection();
      if (s == null)
      {
        return null;
      }
      IDictionary<int, double> dictionary = null;
      foreach (var ss in s)
      {
        var split = ss.Split('=');

        if (split.Length != 2)
        {
          throw new System.Exception($"Syntax error in {path}:\n{ss}");
        }

        if (String.Equals(split[0], "CalibrationTime", StringComparison.OrdinalIgnoreCase))
        {
          continue;
        }

        var frequency = Convert.ToInt32(split[0]);

        if (double.TryParse(split[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double correction))
        {
          // Version 1 integer values are tenths: "1000=-15" gives -1.5, but "1000=-15.0" stays
          // -15.0. A repeated frequency makes Add throw.
          if (version < 2 && !split[1].Contains(".")) // not fully compatible with version 1
          {
            correction /= 10.0;
          }

          dictionary ??= new SortedDictionary<int, double>();
          dictionary.Add(frequency, correction);
        }
      }
      return dictionary;
    }
  }
}
