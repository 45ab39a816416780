/*
 * Extension helpers that turn fragments of text lines into values: they strip comments, split
 * around a separator, and map loose keywords to ear side, track type, masking signal and flags,
 * levels, millisecond times and booleans. The methods share no state, and most lower-case their
 * input before matching.
 */
using System;
using System.Linq;
using Common.Interfaces.Enums;
using Common.Interfaces.Playlists;

namespace Common.Playlists.Helpers
{
	internal static class SpeechParserExtensions
	{
		/// <summary>
		/// Returns the trimmed text before the first ordinal match of the separator, or empty when
		/// it is absent.
		/// </summary>
		public static string Before(this string text, string separator)
		{
			var i = text.IndexOf(separator, StringComparison.Ordinal);
			return i != -1 ? text.Substring(0, i).Trim() : string.Empty;
		}


		public static string After(this string text, string separator)
		{
			var i = text.IndexOf(separator, StringComparison.Ordinal);
			return i != -1 ? text.Substring(i + separator.Length, text.Length - (i + separator.Length)).Trim() : string.Empty;
		}


		public static string UppercaseFirstLetter(this string value)
		{
			// Uppercase the first letter in the string.
			if (string.IsNullOrEmpty(value))
				return string.Empty;

			return char.ToUpper(value[0]) + value.Substring(1);
		}


		/// <summary>
		/// A line starting with ';' yields empty; otherwise the line is cut at a '//' found after
		/// position 0, then at the first ';', so "gain 5 ; note" gives "gain 5".
		/// </summary>
		internal static string StripComments(this string line)
		{
			line = line.TrimEnd();
			if (!string.IsNullOrEmpty(line) && line[0] == ';') return String.Empty; // detect comment at the start of a new line

			var trimPos = line.IndexOf("//");
			if (trimPos > 0) line = line.Substring(0, trimPos).TrimEnd();

			trimPos = line.IndexOf(";");
			return trimPos != -1 ? line.Substring(0, trimPos).TrimEnd() : line;
		}


		/// <summary>
		/// Left is tested first, so text holding both 'l' and 'r' is Left.
		/// </summary>
		internal static Earside ToEarside(this string text)
		{
			var lowerText = text.ToLower();
			if (lowerText.Contains("l") || lowerText.Contains("0"))
				return Earside.Left;
			return lowerText.Contains("r") || lowerText.Contains("1") ? Earside.Right : Earside.Undefined;
		}


		internal static TrackType ToTrackType(this string text)
		{
			return text.ToLower().Contains("calibration") ? TrackType.Calibration : TrackType.WordList;
		}


		internal static SignalType ToMaskingSignal(this string text)
		{
			// Tokens are not trimmed, and the first recognised one decides.
			foreach (var item in text.ToLower().Split(',', ';'))
			{
				switch (item)
				{
					case "narrownoise":
					case "nbn": return SignalType.NarrowbandMasking;
					case "whitenoise":
					case "wbn": return SignalType.WhiteNoise;
					case "speechnoise":
					case "swn": return SignalType.SpeechNoise;
					case "oppositechannel": return SignalType.Wave;
				}
			}
			return SignalType.Undefined;
		}


		internal static MaskingFlags ToMaskingFlags(this string text)
		{
			var result = MaskingFlags.None;
			// Recognised tokens are OR-ed, so "forced,locked" sets both flags.
			foreach (var item in text.ToLower().Split(',', ';'))
			{
				switch (item)
				{
					case "forced": result |= MaskingFlags.Forced; break;
					case "locked": result |= MaskingFlags.Locked; break;
					case "isoffset": result |= MaskingFlags.LevelIsOffset; break;
				}
			}
			return result;
		}


		/// <summary>
		/// int.MinValue means no token held ':' or '='.
		/// </summary>
		internal static int ToLevel(this string text)
		{
			foreach (var item in text.ToLower().Split(',', ';'))
			{
				if (item.Contains(":")) return Convert.ToInt32(item.After(":"));
				if (item.Contains("=")) return Convert.ToInt32(item.After("="));
			}
			return int.MinValue;
		}


		internal static int ToTime(this string text)
		{
			switch (text.Count(c => c == ':'))
			{
				// Minutes:seconds, so "1:30" is 60000 + 30000 = 90000; with "ms" it is
				// seconds:milliseconds, so "1:500ms" is 1500.
				case 1:
					var colonPos = text.LastIndexOf(':');
					var right = text.Substring(colonPos + 1, text.Length - colonPos - 1);
					return text.Substring(0, colonPos).ToTime() * (text.EndsWith("ms") ? 1 : 60) + right.ToTime();

				// "1:02:03" is 3600000 plus "02:03" (123000), giving 3723000 ms.
				case 2:
					var secondColonPos = text.IndexOf(':');
					return text.Substring(0, secondColonPos).ToTime() * (text.EndsWith("ms") ? 60 : 3600) + text.Substring(secondColonPos + 1, text.Length - secondColonPos - 1).ToTime();

				case 3:
					colonPos = text.LastIndexOf(':');
					return text.Substring(0, colonPos).ToTime() + text.Substring(colonPos + 1).ToTime();

				default:
					// "2.250" gives 2250, "250ms" gives 250, and "5s" or "5" gives 5000.
					if (text.Contains(".")) // parse seconds.milliseconds
					{
						var thisTime = text.Split('.');
						return (Convert.ToInt32(thisTime[0]) * 1000) + Convert.ToInt32(thisTime[1]);
					}

					if (text.EndsWith("ms"))
						return Convert.ToInt32(text.Substring(0, text.Length - 2));

					if (text.Contains("s")) text = text.Substring(0, text.Length - 1);
					return Convert.ToInt32(text) * 1000;
			}
		}


		/// <summary>
		/// True for "true", "Yes" or "1"; text without 't', 'y' or '1' is false.
		/// </summary>
		internal static bool ToBool(this string text)
		{
			var lowerText = text.ToLower();
			return lowerText.Contains("t") || lowerText.Contains("y") || lowerText.Contains("1");
		}
	}
}
