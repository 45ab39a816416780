/*
 * Reads and writes Windows INI files through the Win32 profile functions. Static methods take the
 * file path on every call, and an instance remembers one path and forwards to them. The typed
 * readers build on ReadString, which grows its buffer until the value fits, except ReadInt, which
 * calls the native integer reader directly. Writers first make sure the target folder exists, and
 * deletes are writes of null through the same native call. Nothing is cached, so every call goes
 * to the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Seldavex.MvvmTools.Helpers.Implementations;

public class IniFile
{
    private readonly string m_path;

    /// <summary>
    /// These are the Unicode entry points of the Windows profile API, and every read and write in
    /// this class goes through these four imports.
    /// </summary>
    [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern long WritePrivateProfileString(string section,
        string key, string value, string filePath);

    [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern int GetPrivateProfileString(string section,
        string key, string defaultVal, StringBuilder retVal, int size, string filePath);

    [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern int GetPrivateProfileInt(string section,
        string key, int defaultVal, string filePath);

    [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern int GetPrivateProfileSection(string section, 
        char[] lpszBuffer, int nSize, string filePath);

    public IniFile(string iniPath = null)
    {
        m_path = iniPath;
    }

    public string Path => m_path;

    #region Read Operations

    #region ReadString methods

    public static string ReadString(string section, string key, 
        string defaultVal, int maxSize, string filePath)
    {
        // GetPrivateProfileString reports a truncated value by returning the buffer size minus
        // one. When a null section or key makes it return a list of names ending in a double null,
        // it returns the size minus two.
        var extraSize = string.IsNullOrEmpty(section) || string.IsNullOrEmpty(key) ? 2 : 1;

        while (true)
        {
            var retVal = new StringBuilder(maxSize);
            var read = GetPrivateProfileString(section, key, defaultVal, retVal, maxSize, filePath);
            // Zero means nothing was copied, which covers an empty value and a missing key with an
            // empty default, and both give defaultVal. A missing key with a non-empty default
            // comes back through the buffer instead.
            if (read == 0)
                return defaultVal;

            // A full buffer may hide a longer value, so the size doubles and the call repeats.
            // With maxSize 260, a 300-character value first returns 259, then fits in 520 and
            // returns 300.
            if (read == maxSize - extraSize)
                maxSize *= 2;
            else
                return retVal.ToString().Trim();
        }
    }

    public string ReadString(string section, string key, string defaultVal = null, int maxSize = 260)
    {
        return ReadString(section, key, defaultVal, maxSize, m_path);
    }

    #endregion ReadString
   
    #region ReadInt methods

    public static int ReadInt(string section, string key, int defaultVal, string filePath)
    {
        return GetPrivateProfileInt(section, key, defaultVal, filePath);
    }

    public int ReadInt(string section, string key, int defaultVal = 0)
    {
        return ReadInt(section, key, defaultVal, m_path);
    }

    #endregion ReadInt

    #region ReadLong methods

    /// <summary>
    /// The read starts with a 40-character buffer, enough for any Int64 text. A non-numeric value
    /// makes Convert.ToInt64 throw rather than fall back to defaultVal.
    /// </summary>
    public static long ReadLong(string section, string key, long defaultVal, string filePath)
    {
        var retVal = ReadString(section, key, null, 40, filePath);

        if (!string.IsNullOrEmpty(retVal))
            return Convert.ToInt64(retVal);

        return defaultVal;
    }
    
    public long ReadLong(string section, string key, long defaultVal = 0)
    {
        return ReadLong(section, key, defaultVal, m_path);
    }

    #endregion ReadLong

    #region ReadDouble methods

    /// <summary>
    /// An empty or missing value, or one the parser rejects, yields defaultVal. Without a provider
    /// the invariant culture is used, so "1.5" parses as 1.5 under any system culture.
    /// </summary>
    public double? ReadDouble(string section, string key, double? defaultVal = null, IFormatProvider provider = null)
    {
        var retString = ReadString(section, key, null);
        try
        {
            if (!string.IsNullOrEmpty(retString))
                return Convert.ToDouble(retString, provider ?? System.Globalization.CultureInfo.InvariantCulture);
        }
        catch
        {
            // ignore
        }

        return defaultVal;
    }
    #endregion ReadDouble
   
    #region ReadBool methods

    public bool ReadBool(string section, string key, bool defaultVal = false)
    {
        var retVal = ReadString(section, key);
        if (string.IsNullOrEmpty(retVal))
            return defaultVal;

        retVal = retVal.ToLowerInvariant();

        // Matching ignores case and accepts only these four spellings, so any other non-empty
        // text, such as "on" or "2", reads as false rather than as defaultVal.
        return retVal is "y" or "yes" or "1" or "true";
    }

    #endregion ReadBool

    #region ReadSection methods
    public IList<string> ReadSection(string section, int maxSize = 1024)
    {
        while (true)
        {
            var buffer = new char[maxSize];
            // GetPrivateProfileSection fills the buffer with key=value entries, each ending in a
            // null. It signals truncation by returning the size minus two, which triggers the
            // doubling below.
            var read = GetPrivateProfileSection(section, buffer, maxSize, m_path);
            // A missing section and a section with no entries both return null, not an empty list.
            if (read == 0)
                return null;

            if (read != (maxSize - 2))
            {
                // Trimming the trailing nulls before splitting drops the empty tail, so
                // "a=1\0b=2\0" followed by unused zeros becomes ["a=1", "b=2"].
                var lines = new string(buffer).Trim('\0').Split('\0');
                return lines.ToList();
            }
            maxSize *= 2;
        }
    }
    #endregion ReadSection
    #endregion Read operations

    #region Write Operations 

    // Write operations also create the directory
    private static void AssumeDirectory(string path)
    {
        if (string.IsNullOrEmpty(path))
            return;

        // Only the folder part is passed on, because the path names the file itself.
        path = System.IO.Path.GetDirectoryName(path);
        FileHelper.CreateDirectory(path, true);
    }

    #region WriteString methods

    public static void WriteString(string section, string key, string value, string filePath)
    {
        AssumeDirectory(filePath);
        WritePrivateProfileString(section, key, value, filePath);
    }

    public void WriteString(string section, string key, string value)
    {
        WriteString(section, key, value, m_path);
    }

    #endregion WriteString methods 

    #region WriteInt methods

    public static void WriteInt(string section, string key, int value, string filePath)
    {
        WriteString(section, key, value.ToString(), filePath);
    }

    #endregion WriteInt methods
    
    #region WriteLong methods
    
    public static void WriteLong(string section, string key, long value, string filePath)
    {
        WriteString(section, key, value.ToString(), filePath);
    }

    #endregion WriteLong methods

    public void WriteInt(string section, string key, int value)
    {
        WriteInt(section, key, value, m_path);
    }

    public void WriteLong(string section, string key, long value)
    {
        WriteLong(section, key, value, m_path);
    }

    #region DeleteKey methods

    public static void DeleteKey(string section, string key, string filePath)
    {
        // A null value tells WritePrivateProfileString to remove the key.
        WriteString(section, key, null, filePath);
    }

    public void DeleteKey(string section, string key)
    {
        WriteString(section, key, null);
    }
    #endregion DeleteKey methods

    #region DeleteSection methods
    public static void DeleteSection(string section, string filePath)
    {
        // A null key tells WritePrivateProfileString to remove the whole section together with all
        // its keys.
        WriteString(section, null, null, filePath);
    }

    public void DeleteSection(string section)
    {
        DeleteSection(section, m_path);
    }
    #endregion DeleteSection
    #endregion Write Operations

    #region SectionExists methods

    public bool SectionExists(string section)
    {
        // Only whether anything was copied matters, so a tiny buffer is enough. A section header
        // with no keys under it returns zero and is reported as absent.
        var buffer = new char[3];
        var read = GetPrivateProfileSection(section, buffer, 3, m_path);

        return read != 0;
    }

    #endregion SectionExists methods

    #region KeyExists method

    public bool KeyExists(string section, string key)
    {
        // A key that is present with an empty value counts as missing, because ReadString maps an
        // empty read to the null default.
        var retVal = ReadString(section, key);
        return !string.IsNullOrEmpty(retVal);
    }
    #endregion KeyExists methods
}
