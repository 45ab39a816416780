/*
 * Reads a line-based speech material description into SpeechMaterial objects. Parse walks the file
 * line by line. A "cd{" line opens a material, key=value lines fill it, and a "}" closes it. Each
 * "track{" block goes to ParseTrack, which reads from the same reader up to the track's closing
 * brace. Schema and id lines outside the cd blocks are stamped onto each material as it closes.
 * ReadLine keeps a static line counter that Parse resets, so SyntaxError can report where the
 * input broke.
 */
using Common.Interfaces.Enums;
using Common.Interfaces.Playlists;
using Common.Playlists.Helpers;
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace Common.Playlists
{
    internal static class AvantSpeechMaterialParser
    {
        /// <summary>
        /// Counts the lines read through ReadLine, for error messages. It is static, so all calls
        /// share it, and Parse resets it at the start.
        /// </summary>
        static int m_lineNumber;

        public static List<SpeechMaterial> Parse(IPlaylistManager playlistManager, string path)
        {
            List<SpeechMaterial> retList = new List<SpeechMaterial>();
            SpeechMaterial speechMaterial = null;
            StreamReader reader = FileHelper.OpenText(path);
            bool cdStarted = false;
            // Sequential track number within the current cd, used when a track header has no
            // explicit "=n".
            int trackIndex = 0;
            int? trackNumber = null;
            string schema = null;
            Guid guid = Guid.Empty;

            // Closes the current material. It copies the latest schema and id, which are never
            // cleared, so a header line outside the blocks applies to every material closed after
            // it. It also clears cdStarted so a new cd may open. It does nothing when no material
            // is open, so a stray "}" is harmless.
            void _Add()
            {
                if (speechMaterial != null)
                {
                    speechMaterial.Guid = guid;
                    speechMaterial.Schema = schema;
                    retList.Add(speechMaterial);
                    speechMaterial = null;
                    cdStarted = false;
                }
            }

            m_lineNumber = 0;
            using (reader)
            while (!reader.EndOfStream)
            {
                string line = ReadLine(reader);
                if (line == null) continue;

                // A line containing "{" is treated as a block opener even if it also holds "}".
                if (line.Contains("{"))
                {
                    //我们开始了，是cd还是wordlist
                    string tagName = line.Before("{").ToLower();
                    // For a header such as "track=7{", the number is kept for the next track and
                    // the tag is cut to "track". A non-numeric value makes XmlConvert throw.
                    if (tagName.Contains("="))
                    {
                        trackNumber = XmlConvert.ToInt32(tagName.After("="));
                        tagName = tagName.Before("=");
                    }

                    switch (tagName)
                    {
                        case "cd":
                            // A cd opened inside an open cd is rejected.
                            if (cdStarted) SyntaxError();
                            trackIndex = 0;
                            trackNumber = null;
                            cdStarted = true;
                            speechMaterial = new SpeechMaterial(playlistManager) { Path = path };
                            break;

                        case "track":
                            // Explicit numbers do not advance the counter, so "track{", "track=7{"
                            // and "track{" get indexes 0, 7 and 1.
                            ParseTrack(reader, trackNumber ?? trackIndex++, speechMaterial);
                            trackNumber = null;
                            break;

                        default:
                            SyntaxError();
                            break;
                    }
                }
                else if (line.Contains("}"))
                {
                    _Add();
                }
                else
                {
                    string s = line.Before("=").ToLower();
                    // Inside a cd, only name, serial and filepath are recognised. Every other key,
                    // schema and id included, is traced and skipped.
                    if (cdStarted)
                    {
                        switch (s)
                        {
                            case "name":
                                speechMaterial.Name = line.After("=");
                                break;
                            case "serial":
                                speechMaterial.Serial = line.After("=");
                                break;
                            case "filepath":
                                speechMaterial.PlaylistPath = line.After("=");
                                break;
                            default:
                                Trace.WriteLine("Ignoring line: " + line);
                                break;
                        }
                        continue;
                    }

                    // Outside a cd, keys other than schema and id are ignored without any message.
                    switch (s)
                    {
                        case "schema":
                            schema = line.After("=");
                            break;
                        case "id":
                            try
                            {
                                // A malformed id is reported as a syntax error with the current
                                // line number instead of the Guid format error.
                                guid = new Guid(line.After("="));
                            }
                            catch
                            {
                                SyntaxError();
                            }
                            break;
                    }
                }
            }
            // Adds a material whose closing brace is missing at the end of the file.
            _Add();
            return retList;
        }

        /// <summary>
        ///  Descr: Lee la siguiente línea 
        ///  (no vacía y sin comentarios)
        /// </summary>
        static string ReadLine(StreamReader reader)
        {
            // Counts every physical line read here, blank and comment-only ones included.
            m_lineNumber++;
            string line = reader.ReadLine().StripComments();
            // A null result tells callers to skip the line.
            if (string.IsNullOrEmpty(line)) return null;
            return line;
        }

        static void ParseTrack(StreamReader reader, int trackIndex, SpeechMaterial speechMaterial)
        {
            // Each track starts with a left-ear word list; the lists after each channel block
            // switch ears.
            WordList wordList = new WordList(trackIndex) { Earside = Earside.Left };
            // Set by a wordduration line and passed to every wordlist block after it in this
            // track, so it must come before them. It carries over from one channel to the next.
            int duration = 0;
            bool channelTag = false;
            while (!reader.EndOfStream)
            {
                string line = ReadLine(reader);
                if (line == null) continue;

                if (line.Contains("{"))
                {
                    switch (line.Before("{").ToLower())
                    {
                        case "channel":
                            channelTag = true;
                            break;

                        case "wordlist":
                            // The word list reads its own lines from the shared reader.
                            wordList.Parse(reader, duration);
                            break;
                        default:
                            break;
                    }
                }
                else if (line.Contains("}"))
                {
                    // A "}" that closes a channel block stores the list and starts a new one for
                    // the same track on the other ear from the one just stored. So "side=right" in
                    // the first channel makes the second channel left.
                    if (channelTag)
                    {
                        speechMaterial.WordLists.Add(wordList);
                        wordList = new WordList(trackIndex) { Earside = wordList.Earside == Earside.Left ? Earside.Right : Earside.Left };
                        channelTag = false;
                    }
                    else
                    {
                        // A "}" outside a channel ends the track. The pending list is kept only if
                        // it got a name, which drops the empty list left over after the last
                        // channel block.
                        if (!string.IsNullOrEmpty(wordList.Name)) speechMaterial.WordLists.Add(wordList);
                        return;
                    }
                }
                else
                {
                    switch (line.Before("=").ToLower())
                    {
                        case "name":
                            wordList.Name = line.After("=");
                            break;

                        case "side":
                        case "channel":
                            wordList.Earside = line.After("=").ToEarside();
                            break;

                        case "wordduration":
                            duration = line.After("=").ToTime();
                            break;

                        case "type":
                            // Any type containing "calibration", in any case, marks this track as
                            // the material's calibration file.
                            if (line.After("=").ToLower().Contains("calibration")) speechMaterial.CalibrationFileIndex = trackIndex;
                            wordList.Type = line.After("=");
                            break;

                        case "maskingtype":
                            // The same value is parsed three ways. The flags are assigned here, so
                            // a "locklevels" property placed before this line is lost, while one
                            // placed after it is kept.
                            wordList.MaskingSignal = line.After("=").ToMaskingSignal();
                            wordList.MaskingFlags = line.After("=").ToMaskingFlags();
                            wordList.MaskingLevel = line.After("=").ToLevel();
                            break;

                        case "listtype":
                            wordList.Type = line.After("=");
                            break;

                        case "properties":
                            // Tokens are split on commas or semicolons, lower-cased and trimmed;
                            // unknown tokens are ignored.
                            foreach (var strArray in line.After("=").ToLower().Split(new char[] { ',', ';' }))
                            {
                                switch (strArray.Trim())
                                {
                                    case "binaural":
                                        wordList.IsBinaural = true;
                                        break;
                                    case "locklevels":
                                        wordList.MaskingFlags |= MaskingFlags.Locked;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            break;
                    }
                }
            }
        }

        static void SyntaxError(string text = null)
        {
            // Throws a plain Exception carrying the current line count, plus any extra text on the
            // next line.
            throw new Exception($"Syntax error, line {m_lineNumber}" + (text != null ? "\n" + text : ""));
        }

    }
}
