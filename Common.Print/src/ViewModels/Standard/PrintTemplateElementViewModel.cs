/*
 * Defines print header elements whose rich text is shared per numeric header id through the
 * PrintHeaderSettings.HeaderText dictionary. Only HeaderId is serialized. After deserialization or
 * on Load, the text is read back from the dictionary. Every Text assignment, and each
 * serialization, writes into the dictionary. The logo and client subclasses fix the ids at 2 and
 * 3. The client element also falls back to a built-in RTF body when no text is stored.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using Common.Data.Helpers;
using Common.Interfaces;
using Common.Localization.Properties;
using Common.Print.Model;
using Common.Print.Views.Standard;
using Seldavex.MvvmTools.Helpers;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Converters;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;

namespace Common.Print.ViewModels.Standard;

[Serializable]
[JsonObject(MemberSerialization.OptIn)]
public class PrintHeaderTextElementViewModel : PrintTextElementViewModel
{
    private int m_headerId = 1;

    /// <summary>
    /// Does not read any text. The text arrives through Load, HeaderId or deserialization.
    /// </summary>
    public PrintHeaderTextElementViewModel(int headerId)
    {
        m_headerId = headerId;
        Name = PrintModuleResources.CommonHeaderText;
        GroupId = "Header";

        UpdateStatusText();
    }

    public PrintHeaderTextElementViewModel() : this(1)
    {
    }

    public override double? DefaultWidth => 450;

    public override double? DefaultHeight => 125;

    /// <summary>
    /// Shared by every element, so elements with the same HeaderId show and edit the same text.
    /// </summary>
    private Dictionary<int, string> HeaderText => PrintHeaderSettings.HeaderText;

    [JsonProperty]
    public int HeaderId
    {
        get => m_headerId;
        set
        {
            // A new id pulls the text stored for that id, or null if none is stored.
            if (SetProperty(value, ref m_headerId))
            {
                UpdateText();
                UpdateStatusText();
            }
        }
    }

    /// <summary>
    /// A missing key gives null, which Load treats as not yet loaded.
    /// </summary>
    protected void UpdateText()
    {
        if (HeaderText.TryGetValue(m_headerId, out var text))
        {
            Text = text;
        }
        else
        {
            Text = null;
        }
    }

    private void UpdateStatusText() => StatusText = Name;

    [OnSerialized]
    internal void OnSerialized(StreamingContext context)
    {
        HeaderText[m_headerId] = Text;
    }

    /// <summary>
    /// Hides the base handler with new. Text is not serialized, so it is restored from the
    /// dictionary under the restored HeaderId.
    /// </summary>
    [OnDeserialized]
    internal new void OnDeserialized(StreamingContext context)
    {
        UpdateText();
    }

    /// <summary>
    /// Reads from the dictionary only while Text is still null, so text already set on this element
    /// is kept.
    /// </summary>
    public override bool Load(bool printing)
    {
        base.Load(printing);

        if (Text == null)
            UpdateText();
        UpdateStatusText();

        return true;
    }

    [JsonIgnore]
    public override string Text
    {
        get => base.Text;
        set
        {
            // Each assignment, including null, is written to the shared dictionary under the
            // current id. Other elements with that id see it the next time they call UpdateText.
            base.Text = value;
            HeaderText[m_headerId] = value;
        }
    }

}

public class PrintLogoTextElementViewModel : PrintHeaderTextElementViewModel
{

    /// <summary>
    /// Uses header id 2, so its text is stored apart from the generic header's id 1.
    /// </summary>
    public PrintLogoTextElementViewModel() : base(2)
    {
        Name = PrintModuleResources.LogoHeaderText;
    }

    public override double? DefaultWidth => 450;

    public override double? DefaultHeight => 90;
}

public class PrintHeaderClientElementViewModel : PrintHeaderTextElementViewModel
{
    const string DefaultText = @"{\rtf1\ansi\ansicpg1252\uc1\htmautsp\deff2{\fonttbl{\f0\fcharset0 Times New Roman;}{\f2\fcharset0 Segoe UI;}}{\colortbl\red0\green0\blue0;\red255\green255\blue255;}\loch\hich\dbch\pard\plain\ltrpar\itap0{\lang1033\fs18\f2\cf0 \cf0\ql\sl15\slmult0{\f2 {\ltrch $cfull}\li0\ri0\sa0\sb0\fi0\ql\sl15\slmult0\par}
{\f2 {\ltrch $caddress}\li0\ri0\sa0\sb0\fi0\ql\sl15\slmult0\par}
{\f2 {\ltrch $cphone}\li0\ri0\sa0\sb0\fi0\ql\sl15\slmult0\par}
}
}";

    /// <summary>
    /// Uses header id 3 for the client block.
    /// </summary>
    public PrintHeaderClientElementViewModel() : base(3)
    {
        Name = PrintModuleResources.ClientHeaderText;
    }

    public override double? DefaultWidth => 370;

    public override double? DefaultHeight => 60;

    public override bool Load(bool printing)
    {
        base.Load(printing);

        // Null here means the dictionary had no text for id 3. Assigning the default goes through
        // the Text setter, so the default is also stored in the dictionary.
        if (Text == null)
        {
            Text = DefaultText;
        }

        return true;
    }
}
