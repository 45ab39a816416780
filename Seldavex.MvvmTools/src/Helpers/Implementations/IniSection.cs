/*
 * Binds an IniFile path to one section name so callers pass only keys. Each method forwards to the
 * inherited section-taking overload with the stored name. The inherited overloads stay public, so
 * the same object can still reach other sections of the file.
 */
using System;
using System.Collections.Generic;

namespace Seldavex.MvvmTools.Helpers.Implementations;

public class IniSection : IniFile
{
    private readonly string m_section;

    #region Constructors

    public IniSection(string iniPath, string section) : base(iniPath)
    {
        m_section = section;
    }

    /// <summary>
    /// Only the path of the given IniFile is copied, and the two objects are independent afterward.
    /// </summary>
    public IniSection(IniFile iniFile, string section) : this(iniFile.Path, section)
    {
    }

    #endregion Constructors

    #region ReadXXX methods

    public string ReadString(string key, string defaultVal = null, int maxSize = 260)
    {
        // This call resolves to the base instance overload because no ReadString overload in this
        // class takes four arguments. Adding one here with a matching argument count would turn
        // these forwards into calls back into this class.
        return ReadString(m_section, key, defaultVal, maxSize);
    }

    public int ReadInt(string key, int defaultVal = 0)
    {
        return ReadInt(m_section, key, defaultVal);
    }

    public long ReadLong(string key, long defaultVal = 0L)
    {
        return ReadLong(m_section, key, defaultVal);
    }

    public double? ReadDouble(string key, double? defaultVal = null, IFormatProvider provider = null)
    {
        return ReadDouble(m_section, key, defaultVal, provider);
    }

    public bool ReadBool(string key, bool defaultVal = false)
    {
        return ReadBool(m_section, key, defaultVal);
    }

    public IList<string> ReadSection(int maxSize = 1024)
    {
        return ReadSection(m_section, maxSize);
    }

    #endregion End ReadXXX

    #region WriteXXx methods

    public void WriteString(string key, string value)
    {
        WriteString(m_section, key, value);
    }

    public void WriteInt(string key, int value)
    {
        WriteInt(m_section, key, value);
    }

    public void WriteLong(string key, long value)
    {
        WriteLong(m_section, key, value);
    }

    #endregion WriteXXx methods

    #region Exists methods

    public bool Exists()
    {
        return SectionExists(m_section);
    }

    public bool KeyExists(string key)
    {
        return KeyExists(m_section, key);
    }

    #endregion Exists methods

    #region DeleteSection

    public void DeleteSection()
    {
        DeleteSection(m_section);
    }

    #endregion DeleteSection
}
