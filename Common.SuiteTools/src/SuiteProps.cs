/*
 * Static helpers shared across the suite. They cover GZip compression of byte arrays and of
 * BinaryFormatter-serialized objects, SHA-256 hashing, AES encryption of strings and byte arrays,
 * and message, input and custom dialogs. Dialogs go through a resolved dialog service, or through
 * the stock WPF message box when none is registered. Services come from the service provider;
 * Configuration is resolved lazily, cached in a static field, and supplies the encryptor and
 * decryptor used when callers pass no transform. Dialog work is marshalled onto the dispatcher
 * thread when called from another thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Common.Icons;
using Common.Interfaces.Configuration;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services;
using Seldavex.MvvmTools.Services.Interfaces;

namespace Common.SuiteTools
{
	public static class SuiteProps
	{
		/// <summary>
		/// Added first to every serializer built by SaveJson(path, obj, ...), so enums are written
		/// by name; converters passed by the caller are appended after it.
		/// </summary>
		private static readonly List<JsonConverter> m_converters = new List<JsonConverter>() { new StringEnumConverter() };
		/// <summary>
		/// Backing cache for Configuration; it stays null until the first get resolves a non-null
		/// value, and the setter can replace it or reset it to null.
		/// </summary>
		private static IConfiguration m_configuration;

		#region Compression

		/// <summary>
		/// An empty array yields null rather than an empty GZip stream. A null array passes the
		/// check, throws inside the try, and also ends as null after logging.
		/// </summary>
		public static byte[] CompressData(this byte[] data)
		{
			if (data != null && data.Length == 0) return null;
			try
			{
				using (var ms = new MemoryStream())
				{
					// leaveOpen keeps ms usable after the GZip stream closes; closing first writes
					// the GZip trailer before ToArray reads the buffer.
					using (var gs = new GZipStream(ms, CompressionLevel.Optimal, true))
					{
						gs.Write(data, 0, data.Length);
						gs.Close();
					}
					return ms.ToArray();
				}
			}
			catch (Exception e)
			{
				ErrorLogger.Log("SuiteZip", e.ToString());
			}
			return null;
		}
		/// <summary>
		/// Reverses CompressData. Empty input, null input and data that is not valid GZip all
		/// return null, and the last two are logged.
		/// </summary>
		public static byte[] DecompressData(this byte[] data)
		{
			if (data != null && data.Length == 0) return null;
			try
			{
				using (var ms1 = new MemoryStream(data))
				{
					using (var gs = new GZipStream(ms1, CompressionMode.Decompress))
					{
						using (var ms2 = new MemoryStream())
						{
							// CopyTo reads to the end of the compressed stream, so the output size
							// need not be known beforehand.
							gs.CopyTo(ms2);
							return ms2.ToArray();
						}
					}
				}
			}
			catch (Exception e)
			{
				ErrorLogger.Log("SuiteZip", e.ToString());
			}
			return null;
		}
		/// <summary>
		/// Serializes straight into the GZip stream, giving the format DecompressObject reads back.
		/// TypesWhenNeeded writes type info only where the declared type differs, and Simple drops
		/// version, culture and key token from assembly names.
		/// </summary>
		public static byte[] CompressObject(object obj)
		{
			try
			{
				using (var ms = new MemoryStream())
				{
					using (var gs = new GZipStream(ms, CompressionLevel.Optimal, true))
					{
						var binaryFormatter = new BinaryFormatter() { TypeFormat = System.Runtime.Serialization.Formatters.FormatterTypeStyle.TypesWhenNeeded, AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple };
						binaryFormatter.Serialize(gs, obj);
						// ToArray runs inside the using block, so this Close is what flushes the
						// compressed tail into ms; without it the returned array would be cut
						// short.
						gs.Close();
						return ms.ToArray();
					}
				}
			}
			catch (Exception e)
			{
				ErrorLogger.Log("SuiteZip", e.ToString());
			}
			return null;
		}
		/// <summary>
		/// Any failure, including corrupt data or a type that cannot be loaded, is logged and turns
		/// into a null result.
		/// </summary>
		public static object DecompressObject(byte[] data)
		{
			try
			{
				using (var ms = new MemoryStream(data))
				{
					using (var gs = new GZipStream(ms, CompressionMode.Decompress))
					{
						var binaryFormatter = new BinaryFormatter();
						return binaryFormatter.Deserialize(gs);
					}
				}
			}
			catch (Exception e)
			{
				ErrorLogger.Log("SuiteZip", e.ToString());
			}
			return null;
		}

		#endregion

		#region Binarize

		/// <summary>
		/// Uses the same formatter settings as CompressObject but without compression, and
		/// exceptions reach the caller instead of being logged.
		/// </summary>
		public static byte[] BinarizeObject(object obj)
		{
			using (var ms = new MemoryStream())
			{
				var binaryFormatter = new BinaryFormatter() { TypeFormat = System.Runtime.Serialization.Formatters.FormatterTypeStyle.TypesWhenNeeded, AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple };
				binaryFormatter.Serialize(ms, obj);
				return ms.ToArray();
			}
		}
		/// <summary>
		/// Counterpart of BinarizeObject; a failure to deserialize throws to the caller.
		/// </summary>
		public static object DebinarizeObject(byte[] data)
		{
			var binaryFormatter = new BinaryFormatter();
			using (var memoryStream = new MemoryStream(data))
			{
				return binaryFormatter.Deserialize(memoryStream);
			}
		}

		#endregion

		#region Hash and Encrypt

		/// <summary>
		/// The key is SHA-256 of the whole UTF-8 password (32 bytes, so AES-256), and the IV is
		/// SHA-256 of only the first character. For example, "abc" and "axy" share an IV but get
		/// different keys. The password needs at least one character, or Substring throws. With
		/// zero padding, a 5-byte input encrypts to 16 bytes and decrypts to those 5 bytes followed
		/// by 11 zero bytes.
		/// </summary>
		[SecuritySafeCritical]
		public static ICryptoTransform CreateCryptoTransform(string password, bool isEncryptor)
		{
			byte[] salt1;
			byte[] key;
			using (var cryptoProvider = new SHA256CryptoServiceProvider())
			{
				var password1 = password;
				salt1 = cryptoProvider.ComputeHash(Encoding.UTF8.GetBytes(password1.Substring(0, 1)));
				key = cryptoProvider.ComputeHash(Encoding.UTF8.GetBytes(password1));

				// Keeps the first 16 of the 32 hash bytes, matching the AES block size the IV must
				// have.
				Array.Resize(ref salt1, 16);
			}

			using (var transform = new AesCryptoServiceProvider
			{
				IV = salt1,
				Key = key,
				Padding = PaddingMode.Zeros
			})
			{
				return isEncryptor
				? transform.CreateEncryptor()
				: transform.CreateDecryptor();
			}
		}

		[SecuritySafeCritical]
		public static byte[] Hash(byte[] data)
		{
			using (var cryptoProvider = new SHA256CryptoServiceProvider())
			{
				return cryptoProvider.ComputeHash(data);
			}
		}

		[SecuritySafeCritical]
		public static byte[] Hash(string text)
		{
			return Hash(Encoding.UTF8.GetBytes(text));
		}

		/// <summary>
		/// Hashes the UTF-16 bytes of the secure text, so the result differs from Hash(string),
		/// which uses UTF-8. For example, "ab" hashes the 4 bytes 61 00 62 00 here but the 2 bytes
		/// 61 62 there.
		/// </summary>
		[SecuritySafeCritical]
		public static byte[] Hash(SecureString sText)
		{
			IntPtr textPtr = Marshal.SecureStringToBSTR(sText);
			// The four bytes before a BSTR pointer hold its length in bytes, excluding the
			// terminator.
			int length = Marshal.ReadInt32(textPtr, -4);
			var data = new byte[length];
			// 'using' requires stack allocation, which is not possible with var (not even in "unsafe")
			var pinnedData = GCHandle.Alloc(data, GCHandleType.Pinned);
			// Pinning stops the GC from moving the array and leaving copies of the plain text
			// behind; the finally block zeroes it whether or not hashing succeeds.
			try
			{
				Marshal.Copy(textPtr, data, 0, length);
				Marshal.ZeroFreeBSTR(textPtr);

				return Hash(data);
			}
			finally
			{
				Array.Clear(data, 0, data.Length);
				pinnedData.Free();
			}
		}

		/// <summary>
		/// Null or empty input returns an empty string rather than the hash of nothing. Otherwise
		/// it returns 64 lowercase hex characters, since "x2" pads each byte (0x0a becomes "0a").
		/// </summary>
		[SecuritySafeCritical]
		public static string HashString(string text)
		{
			if (string.IsNullOrEmpty(text)) return string.Empty;

			var data = Hash(text);

			var stringBuilder = new StringBuilder();
			foreach (var option in data)
			{
				stringBuilder.Append(option.ToString("x2"));
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Streams the file through SHA-256 without loading it whole. Its format matches
		/// HashString, so a file holding exactly the UTF-8 bytes of a text yields the same string.
		/// Any I/O error silently returns null.
		/// </summary>
		[SecuritySafeCritical]
		public static string FileHashString(string filePath)
		{
			try
			{
				using (var sha256 = SHA256.Create())
				{
					using (var strm = File.OpenRead(filePath))
					{
						var data = sha256.ComputeHash(strm);
						return System.BitConverter.ToString(data).Replace("-", "").ToLowerInvariant();
					}
				}
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// Uses Rfc2898DeriveBytes (PBKDF2) with that constructor's defaults. The key and IV come
		/// from two consecutive GetBytes calls, so the IV is bytes 33 to 48 of the derived stream,
		/// and DecryptString with the same password and salt rebuilds both. The salt is
		/// ASCII-encoded and must give at least 8 bytes, or the constructor throws and null is
		/// returned. Padding is the AES default (PKCS7), unlike CreateCryptoTransform.
		/// </summary>
		[SecurityCritical]
		public static string EncryptString(string password, string clearText, string salt, Encoding encoding = null /*UTF8*/)
		{
			try
			{
				using (var key = new Rfc2898DeriveBytes(password, Encoding.ASCII.GetBytes(salt)))
				{
					var aes = new AesCryptoServiceProvider()
					{
						Key = key.GetBytes(32),
						IV = key.GetBytes(16),
					};
					return EncryptString(clearText, aes.CreateEncryptor(), encoding);
				}
			}
			catch (Exception)
			{
			}
			return null;
		}
		/// <summary>
		/// Falls back to Configuration's encryptor when no transform is given. If neither exists,
		/// the lock throws on null and the method returns null.
		/// </summary>
		public static string EncryptString(string clearText, ICryptoTransform cryptoTransform = null /*Configuration?.EncryptorTransform*/, Encoding encoding = null /*UTF8*/)
		{
			try
			{
				var bytes = encoding != null ? encoding.GetBytes(clearText) : Encoding.UTF8.GetBytes(clearText);
				using (var ms = new MemoryStream())
				{
					if (cryptoTransform == null)
					{
						cryptoTransform = Configuration?.EncryptorTransform;
					}
					// A transform carries state between blocks, so the lock keeps threads that
					// share one transform, such as the Configuration default, from interleaving.
					lock (cryptoTransform)
					{
						using (var cs = new CryptoStream(ms, cryptoTransform, CryptoStreamMode.Write))
						{
							cs.Write(bytes, 0, bytes.Length);
						}
					}
					// ToArray is called only after the CryptoStream is disposed, which writes the
					// final padded block; ToArray still works on the closed MemoryStream. The
					// result is Base64 text.
					return Convert.ToBase64String(ms.ToArray());
				}
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// Mirror of the password-based EncryptString; the same password, salt and encoding must be
		/// used, or padding fails and null is returned.
		/// </summary>
		public static string DecryptString(string password, string cipherText, string salt, Encoding encoding = null /*UTF8*/)
		{
			try
			{
				using (var key = new Rfc2898DeriveBytes(password, Encoding.ASCII.GetBytes(salt)))
				{
					var aes = new AesCryptoServiceProvider()
					{
						Key = key.GetBytes(32),
						IV = key.GetBytes(16),
					};
					return DecryptString(cipherText, aes.CreateDecryptor(), encoding);
				}
			}
			catch (Exception)
			{
			}
			return null;
		}
		/// <summary>
		/// Invalid Base64, a wrong key or a padding error all return null. The encoding must match
		/// the one used to encrypt.
		/// </summary>
		public static string DecryptString(string cipherText, ICryptoTransform cryptoTransform = null /*Configuration?.DecryptorTransform*/, Encoding encoding = null /*UTF8*/)
		{
			try
			{
				var bytes = Convert.FromBase64String(cipherText);
				using (var ms = new MemoryStream(bytes))
				{
					if (cryptoTransform == null)
					{
						cryptoTransform = Configuration?.DecryptorTransform;
					}
					lock (cryptoTransform)
					{
						using (var cs = new CryptoStream(ms, cryptoTransform, CryptoStreamMode.Read))
						{
							using (var sr = new StreamReader(cs, encoding ?? Encoding.UTF8))
							{
								return sr.ReadToEnd();
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// Unlike the string variants, this returns raw bytes rather than Base64 and does not catch
		/// exceptions.
		/// </summary>
		public static byte[] EncryptBytes(byte[] bytes, ICryptoTransform cryptoTransform = null /*Configuration?.EncryptorTransform*/)
		{
			if (cryptoTransform == null)
			{
				cryptoTransform = Configuration?.EncryptorTransform;
			}
			using (var ms = new MemoryStream())
			{
				lock (cryptoTransform)
				{
					using (var cs = new CryptoStream(ms, cryptoTransform, CryptoStreamMode.Write))
					{
						cs.Write(bytes, 0, bytes.Length);
						// Flushes the last, padded block into ms. With the zero-padding transform
						// from CreateCryptoTransform, 20 bytes become 32.
						cs.FlushFinalBlock();
					}
				}
				return ms.ToArray();
			}
		}
		/// <summary>
		/// Pushes the ciphertext through the decryptor in write mode, the same stream shape as
		/// EncryptBytes. Exceptions propagate to the caller.
		/// </summary>
		public static byte[] DecryptBytes(byte[] bytes, ICryptoTransform cryptoTransform = null /*Configuration?.DecryptorTransform*/)
		{
			if (cryptoTransform == null)
			{
				cryptoTransform = Configuration?.DecryptorTransform;
			}
			using (var ms = new MemoryStream())
			{
				lock (cryptoTransform)
				{
					using (var cs = new CryptoStream(ms, cryptoTransform, CryptoStreamMode.Write))
					{
						cs.Write(bytes, 0, bytes.Length);
						cs.FlushFinalBlock();
					}
				}
				return ms.ToArray();
			}
		}
		#endregion

		#region MessageBox

		/// <summary>
		/// Dialog is resolved on every call, so a helper registered later takes effect at once.
		/// Without one, the stock box is used, and a null title is filled by WinMessageBox.
		/// </summary>
		public static MessageBoxResult MessageBox(string message, string title, MessageBoxButton button = MessageBoxButton.OK, UIElement icon = null)
		{
			if (Dialog == null)
				return WinMessageBox(FormatMessage(message), title, button);

			return Invoke(() =>
				Dialog.ShowMessageBox(
					title ?? DefaultTitle(button),
					FormatMessage(message),
					button,
					icon ?? DefaultIcon(button))
			);
		}

		/// <summary>
		/// The stock-box fallback has no timeout and waits for the user.
		/// </summary>
		public static MessageBoxResult MessageBoxWithTimeout(string message, string title, TimeSpan timeout, MessageBoxButton button = MessageBoxButton.OK, UIElement icon = null)
		{
			if (Dialog == null)
				return WinMessageBox(FormatMessage(message), title, button);

			return Invoke(() =>
				Dialog.ShowMessageBoxWithTimeout(
					title ?? DefaultTitle(button),
					FormatMessage(message),
					button,
					icon ?? DefaultIcon(button),
					timeout)
			);
		}

		/// <summary>
		/// Turns the two-character sequence backslash-n, as stored in resource text, into a real
		/// line break; null becomes an empty string.
		/// </summary>
		private static string FormatMessage(string message)
		{
			return message?.Replace(@"\n", "\n") ?? string.Empty;
		}

		/// <summary>
		/// The title is chosen by DefaultTitle from the buttons alone.
		/// </summary>
		public static MessageBoxResult MessageBox(string message, MessageBoxButton button = MessageBoxButton.OK, UIElement icon = null)
		{
			if (Dialog == null)
				return WinMessageBox(message, button: button);

			return Invoke(() =>
				Dialog.ShowMessageBox(
					DefaultTitle(button),
					FormatMessage(message),
					button,
					icon ?? DefaultIcon(button))
			);
		}

#pragma warning disable CA1416 // This call site is reachable on all platforms. 'MessageBox' is unsupported on: 'maccatalyst', 'tvos'
		/// <summary>
		/// MessageBoxImage.None means "pick by buttons", so this method always shows an icon.
		/// </summary>
		public static MessageBoxResult WinMessageBox(string message, string title = null, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None) =>
			Invoke(() =>
				System.Windows.MessageBox.Show(message, title ?? DefaultTitle(button), button, icon == MessageBoxImage.None ? DefaultWinIcon(button) : icon)
			);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'MessageBox' is unsupported on: 'maccatalyst', 'tvos'


		/// <summary>
		/// Icons are WPF elements and are built through Invoke, so they are created on the
		/// dispatcher thread that shows them.
		/// </summary>
		public static void InfoMessageBox(string message, string title = null) =>
			MessageBox(message, title ?? ResourceString("Information"), icon: Invoke(() => new Information()));

		public static void WarningMessageBox(string message, string title = null) =>
			MessageBox(message, title ?? ResourceString("Warning"), icon: Invoke(() => new Warning()));

		public static void ErrorMessageBox(string message, string title = null) =>
			MessageBox(message, title ?? ResourceString("Error"), icon: Invoke(() => new Error()));

		public static void ErrorMessageBoxWithTimeout(string message, TimeSpan timeout, string title = null) =>
			MessageBoxWithTimeout(message, title ?? ResourceString("Error"), timeout, icon: Invoke(() => new Error()));
		/// <summary>
		/// The full exception is logged with a timestamp under the given file name or "Error",
		/// while the user sees only its Message.
		/// </summary>
		public static void ExceptionMessageBox(Exception e, string fileName = null, string title = null) 
		{
			ErrorLogger.LogWithTime(fileName ?? "Error", e);
			ErrorMessageBox(e.Message, title);
		}

		/// <summary>
		/// OK or Yes gives true; No, Cancel and None give false.
		/// </summary>
		public static bool QuestionMessageBox(string message, string title = null, MessageBoxButton button = MessageBoxButton.YesNo)
		{
			var result = MessageBox(message, title ?? ResourceString("Question"), button, icon: Invoke(() => new Question()));
			return result == MessageBoxResult.OK || result == MessageBoxResult.Yes;
		}

		/// <summary>
		/// Cancel maps to null, so with YesNoCancel the results are Yes → true, No → false, Cancel
		/// → null.
		/// </summary>
		public static bool? QuestionExMessageBox(string message, string title = null, MessageBoxButton button = MessageBoxButton.YesNoCancel)
		{
			var result = MessageBox(message, title ?? ResourceString("Question"), button, Invoke(() => new Question()));
			return result == MessageBoxResult.Cancel ? (bool?)null : (result == MessageBoxResult.OK || result == MessageBoxResult.Yes);
		}

		public static bool ConfirmationMessageBox(string message, string title = null, MessageBoxButton button = MessageBoxButton.YesNo)
		{
			var result = MessageBox(message, title ?? ResourceString("Confirmation"), button, Invoke(() => new Question()));
			return result == MessageBoxResult.OK || result == MessageBoxResult.Yes;
		}

		/// <summary>
		/// The title falls back from the given title to the "Confirmation" resource, then to
		/// DefaultTitle when that resource is missing. The stock-box fallback ignores the timeout.
		/// </summary>
		public static bool ConfirmationMessageBoxWithTimeout(string message, TimeSpan timeout, string title = null, MessageBoxButton button = MessageBoxButton.YesNo)
		{
			var result =
				Dialog != null ?
				Invoke(() =>
					Dialog.ShowMessageBoxWithTimeout(title ?? ResourceString("Confirmation") ?? DefaultTitle(button), FormatMessage(message), button, Invoke(() => new Question()) ?? DefaultIcon(button), timeout)
				) :
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'MessageBox' is unsupported on: 'maccatalyst', 'tvos'
				WinMessageBox(FormatMessage(message), title ?? ResourceString("Confirmation"), button);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'MessageBox' is unsupported on: 'maccatalyst', 'tvos'
			return result == MessageBoxResult.OK || result == MessageBoxResult.Yes;
		}

		public static bool? ConfirmationExMessageBox(string message, string title = null, MessageBoxButton button = MessageBoxButton.YesNoCancel)
		{
			var result = MessageBox(message, title ?? ResourceString("Confirmation"), button, Invoke(() => new Question()));
			return result == MessageBoxResult.Cancel ? (bool?)null : (result == MessageBoxResult.OK || result == MessageBoxResult.Yes);
		}

		/// <summary>
		/// Calls Dialog directly without the null check the message boxes use, so it needs a
		/// registered IDialogHelper.
		/// </summary>
		public static bool InputBox(ref string text, string title = null, string textTitle = null, Func<string, bool> validator = null, UIElement icon = null) =>
			Dialog.ShowInputBox(ref text, title, textTitle, validator, icon ?? Invoke(() => new EditIcon()));

		/// <summary>
		/// YesNo and YesNoCancel map to "Question"; every other button set, including OK and
		/// OKCancel, maps to "Warning".
		/// </summary>
		private static string DefaultTitle(MessageBoxButton button) =>
			button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel ? ResourceString("Question") : ResourceString("Warning");

		/// <summary>
		/// Same mapping as DefaultTitle; if creating the icon throws, null is returned and the
		/// dialog gets no icon.
		/// </summary>
		private static UIElement DefaultIcon(MessageBoxButton button)
		{
			try
			{
				return button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel ? Invoke(() => new Question()) : Invoke(() => new Warning());
			}
			catch (Exception)
			{
			}
			return null;
		}

		private static MessageBoxImage DefaultWinIcon(MessageBoxButton button) => (
			button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel
		) ? MessageBoxImage.Question : MessageBoxImage.Warning;

		/// <summary>
		/// Send priority runs the delegate synchronously ahead of queued work. Without an
		/// Application, or when already on its thread, the delegate runs inline.
		/// </summary>
		private static T Invoke<T>(Func<T> a) => InvokeRequired ? (T)Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, a) : a();
		private static bool InvokeRequired => Application.Current?.Dispatcher != null && Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread;
		#endregion

		#region Helper

		public static T Resolve<T>()
		{
			return SeldavexServiceProvider.ResolveOrDefault<T>();
		}
		/// <summary>
		/// Returns the implementation cast to T so callers can use it directly; an object that is
		/// not a T throws InvalidCastException.
		/// </summary>
		public static T Register<T>(object implementation)
		{
			SeldavexServiceProvider.Register<T>((T)implementation);
			return (T)implementation;
		}
		public static void UnRegister<T>()
		{
			SeldavexServiceProvider.UnRegister<T>();
		}
		public static void UnRegister(object implementation)
		{
			SeldavexServiceProvider.UnRegister(implementation);
		}
		/// <summary>
		/// A null result from Resolve is not cached, so each get retries until a configuration is
		/// registered or assigned.
		/// </summary>
		public static IConfiguration Configuration
		{
			get { return m_configuration ?? (m_configuration = Resolve<IConfiguration>()); }
			set { m_configuration = value; }
		}

		public static ButtonType ShowDialog(IDialogViewModel dialog) => Dialog.ShowDialog(dialog);
		public static IDialogHelper Dialog => Resolve<IDialogHelper>();

		public static ILogWindow LogWindow => Resolve<ILogWindow>();

		/// <summary>
		/// Reads Configuration without a null check, so a configuration must be available.
		/// </summary>
		public static ISettingsManager SettingsManager => Configuration.SettingsManager;

		public static T GetSetting<T>() where T : class, IRootSettings => SettingsManager?.GetSetting<T>();

		/// <summary>
		/// With shortText, "short" is passed as the converter's prefix.
		/// </summary>
		public static string ResourceEnumString(object obj, bool shortText = false) =>
			EnumLocalizationConverter.Convert(obj, shortText ? "short" : null);

		public static string ResourceEnumString(object obj, string prefix) =>
			EnumLocalizationConverter.Convert(obj, prefix);

		/// <summary>
		/// TryFindResource returns null for a missing key; unboxing null to the Color struct
		/// throws, while the Brush cast just yields null.
		/// </summary>
		public static Color ResourceColor(object obj) => (Color)Application.Current.TryFindResource(obj);
		public static Brush ResourceBrush(object obj) => (Brush)Application.Current.TryFindResource(obj);

		/// <summary>
		/// Looks the key up in Resources.Culture and converts escaped \n like FormatMessage; a
		/// missing key gives null.
		/// </summary>
		public static string ResourceString(string key, System.Resources.ResourceManager resourceManager = null) =>
			(resourceManager ?? Resources.ResourceManager?? null)?.GetString(key, Resources.Culture)?.Replace(@"\n", "\n");

		/// <summary>
		/// Spaces in the key become underscores, so "Save as" looks up "Save_as". A missing entry
		/// returns defaultString, or else the original key with its spaces.
		/// </summary>
		public static string ResourceStringOrDefault(string key, System.Resources.ResourceManager resourceManager = null, string defaultString = null)
		{
			var s = (resourceManager ?? Resources.ResourceManager?? null)?.GetString(key.Replace(' ', '_'), Resources.Culture);
			return s==null ? defaultString ?? key : s.Replace(@"\n", "\n");

		}


		/// <summary>
		/// Does nothing when no busy-cursor service is registered.
		/// </summary>
		public static void StartWaitCursor() => Resolve<IBusyCursorService>()?.StartBusy();

		public static bool LoadJson(object obj, string path) => JsonTools.Load(obj, path);
		public static bool SaveJson(object obj, string path, JsonTools.Flags flags = JsonTools.Flags.NoTypenames) => JsonTools.Save(obj, path, flags: flags);

		/// <summary>
		/// TypeNameHandling.Auto writes $type only where the runtime type differs from the declared
		/// type, using simple assembly names. JsonTools gets Flags.None because type names are
		/// already configured on this serializer.
		/// </summary>
		public static void SaveJson(string path, object obj, ICryptoTransform cryptoTransform, JsonConverter[] converters = null)
		{
			var js = new JsonSerializer()
			{
				Formatting = Formatting.Indented,
#pragma warning disable SYSLIB0050 // Der Typ oder das Element ist veraltet
				TypeNameHandling = TypeNameHandling.Auto,
				TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple
#pragma warning restore SYSLIB0050 // Der Typ oder das Element ist veraltet
			};
			m_converters.ForEach(js.Converters.Add);
			if (converters != null)
			{
				foreach (var converter in converters)
					js.Converters.Add(converter);
			}

			JsonTools.Save(obj, path, js, cryptoTransform, JsonTools.Flags.None);
		}
		#endregion
	}
}
