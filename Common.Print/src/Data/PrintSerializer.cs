/*
 * Reads and writes print templates as .ptpl files. JSON goes through JsonTools with enums as
 * strings and fills a template the caller supplies, while the XML reader builds a PrintTemplateVM
 * directly. Saving checks a renamed template's new name before calling Delete on it, and SaveUi
 * wraps Save in a file dialog.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Common.Print.ViewModels.Structure;
using Common.SuiteTools;
using Common.Localization.Properties;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Common.Print.Data
{
    public class PrintSerializer
    {
        public static PrintTemplateVM Load(string fileName, bool suppressErrors = false) 
        {
            return Load(new PrintTemplateVM(), fileName, suppressErrors);
        }

        public static T Load<T>(T template, string fileName, bool suppressErrors = false) where T : BasePrintTemplateVM
        {
            var ret = template;

            try
            {
                if(JsonTools.Load(ret, Path.Combine(ret.DirectoryPath, fileName), JsonTools.Flags.ThrowException, new StringEnumConverter()))
                {
                    ret.HasUnsavedData = false;
                    // The last five characters are cut as the extension, so "Report.ptpl" gives
                    // "Report"; a shorter name makes Substring throw, which the catch handles.
                    ret.Name = fileName.Substring(0, fileName.Length - ".ptpl".Length);
                    ret.OriginalName = ret.Name;
                    return ret;
                }
            }
            catch (Exception ex)
            {
                if (!suppressErrors)
                    SuiteProps.ErrorMessageBox(ex.Message ?? SuiteProps.ResourceString("Error"));
            }

            // Reached on a false result or a caught exception; for a class type T this is null.
            return default(T);
        }

        public static PrintTemplateVM LoadXml(string fileName, bool suppressErrors = false)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(PrintTemplateVM));

                using (System.IO.Stream reader = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // The whole file is read into a string and every "<GroupId>Lsm</GroupId>" is
                    // replaced with Rem before deserializing.
                    using (TextReader xmlReader = new System.IO.StringReader(new StreamReader(reader).ReadToEnd().Replace("<GroupId>Lsm</GroupId>", "<GroupId>Rem</GroupId>")))
                    {
                        var template = serializer.Deserialize(xmlReader) as PrintTemplateVM;
                        template.HasUnsavedData = false;
                        return template;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are always logged; suppressErrors only hides the message box, and the
                // caller gets null.
                ErrorLogger.Log(PrintModuleResources.PrintEditorTitle, ex.ToString());
                if (!suppressErrors)
                    SuiteProps.ErrorMessageBox(ex.Message);

                return null;
            }
        }

        public static bool Save(PrintTemplateVM templateVM, string filePath = null, bool asnew = false)
        {
            // Name becomes the file name with up to two extensions removed, e.g. "Report.ptpl"
            // gives "Report".
            if(!string.IsNullOrEmpty(filePath))
            {
                // new save
                templateVM.Name = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(filePath));
            }

            // A template renamed in place must not overwrite another template's file; saving as
            // new skips this check and the Delete call.
            if(templateVM.OriginalName != templateVM.Name && !asnew)
            {
                // check for duplication
                if(File.Exists(Path.Combine(templateVM.DirectoryPath, templateVM.Name + ".ptpl")))
                {
                    SuiteProps.ErrorMessageBox(PrintModuleResources.TemplateNameExists);
                    return false;
                }

                templateVM.Delete();
            }

            // Without a path the template's own full path is used, and only a successful write
            // updates OriginalName and clears HasUnsavedData.
            if(JsonTools.Save(templateVM, filePath ?? templateVM.GetFullPath(), JsonTools.Flags.Independent | JsonTools.Flags.Indent, new StringEnumConverter()))
            {
                templateVM.OriginalName = templateVM.Name;
                templateVM.HasUnsavedData = false;

                return true;
            }

            return false;
        }

        public static bool SaveUi(string name, PrintTemplateVM templateVM, string dirPath)
        {
            SaveFileDialog saveFileDialog = null;
            try
            {
                saveFileDialog = new SaveFileDialog()
                {
                    InitialDirectory = dirPath,
                    FileName = templateVM.GetFileName(name ?? templateVM.Name),
                    DefaultExt = ".ptpl",
                    Filter = $"{PrintModuleResources.PrintSerializerSaveExtXML}|*.ptpl"
                };

                // A cancelled dialog gives null, read as false, so nothing is saved.
                if (saveFileDialog.ShowDialog().GetValueOrDefault())
                {
                    return Save(templateVM, saveFileDialog.FileName, true);
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(PrintModuleResources.PrintEditorTitle, ex.ToString());
                SuiteProps.ErrorMessageBox(ex.Message);

                // On failure the chosen file is deleted and any error from that is ignored;
                // saveFileDialog is null only if building the dialog threw.
                if (saveFileDialog != null)
                {
                    try
                    {
                        File.Delete(saveFileDialog.FileName);
                    }
                    catch
                    {
                    }
                }
            }

            return false;
        }
    }
}
