/*
 * Decides whether a stored license string is valid for this program. The text comes from
 * SetLicenseText or from LoadLicenseText, which reads a license file once and caches it.
 * GetLicenseField base64-decodes that text to UTF-8, base64-decodes the result again, decrypts it
 * with 256-bit Rijndael in CBC mode and splits the plain text on '|'. IsLicenseValid checks the
 * first field, the field count and the parity of a number in the sixth field, and turns any
 * failure into false. Most static members wrap one framework call behind object parameters and
 * casts.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace LicenseValidation
{
	internal partial class LicenseValidator
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsLicenseValid()
		{
			bool result = false;
			try
			{
				// Field 5 is fetched first, so a license with fewer than six fields throws
				// IndexOutOfRangeException here, which the catch turns into false.
				string codeField = this.GetLicenseField(5);
				// Drops the first two characters, so "AB7" leaves "7" for ParseInt.
				string code = (string)LicenseValidator.SkipChars(codeField, 2);
				// Each GetLicenseField call decrypts again and replaces fields, so the Length test
				// sees the split from the field-0 call and rejects more than six fields. C#
				// remainder keeps the sign: 7 % 2 is 1 and passes, while -3 % 2 is -1 and fails,
				// as does any even value.
				if (LicenseValidator.TextEquals(this.GetLicenseField(0), "Shutdown Timer")
					&& this.fields.Length == 6
					&& LicenseValidator.ParseInt(code) % 2 == 1)
				{
					result = true;
				}
			}
			catch (Exception)
			{
				result = false;
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetLicenseField(int a)
		{
			// Both are cleared first, so if decryption or splitting throws, neither keeps data
			// from an earlier call.
			this.fields = null;
			this.decryptedText = null;
			// licenseText must be set first by SetLicenseText or LoadLicenseText; while it is null
			// the base64 decoding throws.
			this.decryptedText = (string)LicenseValidator.ReadLicenseBytes(this.licenseText);
			this.fields = (string[])LicenseValidator.SplitFields(this.decryptedText, new char[]
			{
				'|'
			});
			return this.fields[a];
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetLicenseText(string a)
		{
			// LoadLicenseText reads the file only while this is null, so text set here replaces
			// the file contents.
			this.licenseText = a;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string LoadLicenseText()
		{
			string path;
			// "portable" is a relative path, so it is looked up in the process's current
			// directory, not in the base directory.
			if (LicenseValidator.FileExists("portable"))
			{
				path = (string)LicenseValidator.ConcatPaths(LicenseValidator.GetBaseDirectory(LicenseValidator.GetCurrentDomain()), "\\ShutdownTimer.license");
			}
			else
			{
				path = (string)LicenseValidator.ConcatPaths(LicenseValidator.GetSpecialFolderPath(Environment.SpecialFolder.ApplicationData), "\\Galnelia Systems\\Shutdown Timer\\ShutdownTimer.license");
			}
			// A missing file caches an empty string, so later calls do not look for the file
			// again.
			if (this.licenseText == null)
			{
				object obj;
				if (LicenseValidator.FileExists(path))
				{
					obj = LicenseValidator.ReadTextFile(path);
				}
				else
				{
					obj = string.Empty;
				}
				this.licenseText = (string)obj;
			}
			return this.licenseText;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string DecryptLicense(object a)
		{
			// The outer base64 layer decodes to UTF-8 text that is itself the base64 ciphertext
			// DecryptAes decodes.
			byte[] array = (byte[])LicenseValidator.FromBase64(a);
			string text = (string)LicenseValidator.BytesToString(LicenseValidator.GetUtf8Encoding(), array);
			// DecryptAes turns the key and IV strings into bytes through ASCII, so each must give
			// 32 bytes to fit its 256-bit key and block size.
			return (string)LicenseValidator.DecryptWithKeys("LICENSE_AES_KEY_PLACEHOLDER_0032", "LICENSE_AES_IV__PLACEHOLDER_0032", text);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string DecryptAes(object a, object b, object e)
		{
			string text = (string)e;
			RijndaelManaged rijndaelManaged = new RijndaelManaged();
			// Zeros padding removes nothing on decryption, so trailing zero bytes of the last
			// block stay in the output.
			LicenseValidator.SetPadding(rijndaelManaged, PaddingMode.Zeros);
			LicenseValidator.SetCipherMode(rijndaelManaged, CipherMode.CBC);
			LicenseValidator.SetKeySize(rijndaelManaged, 256);
			// A 256-bit block is a Rijndael setting outside the AES standard, so the IV must also
			// be 32 bytes.
			LicenseValidator.SetBlockSize(rijndaelManaged, 256);
			byte[] keyBytes = (byte[])LicenseValidator.StringToBytes(LicenseValidator.GetAsciiEncoding(), a);
			byte[] ivBytes = (byte[])LicenseValidator.StringToBytes(LicenseValidator.GetAsciiEncoding(), b);
			ICryptoTransform cryptoTransform = (ICryptoTransform)LicenseValidator.CreateAesDecryptor(rijndaelManaged, keyBytes, ivBytes);
			byte[] encrypted = (byte[])LicenseValidator.FromBase64(text);
			// The buffer is one byte longer than the ciphertext and filled by a single Read;
			// unfilled bytes stay zero and, with the padding zeros, end the string as '\0'
			// characters after the last field.
			byte[] buffer = new byte[encrypted.Length + 1];
			MemoryStream stream = new MemoryStream(encrypted);
			CryptoStream cryptoStream = new CryptoStream(stream, cryptoTransform, CryptoStreamMode.Read);
			LicenseValidator.ReadStream(cryptoStream, buffer, 0, buffer.Length);
			return (string)LicenseValidator.BytesToString(LicenseValidator.GetAsciiEncoding(), buffer);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public LicenseValidator()
		{
			LicenseValidator.InitializeDependencies();
			InitializeInstance(this);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object SkipChars(object a, int b)
		{
			// Throws ArgumentOutOfRangeException when the string is shorter than b; a wrong
			// argument type throws InvalidCastException, as in the other object wrappers.
			return ((string)a).Substring(b);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool TextEquals(object a, object b)
		{
			// Ordinal, case-sensitive comparison.
			return ((string)a).Equals((string)b);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ParseInt(object a)
		{
			// Parses with the current culture and throws FormatException or OverflowException on
			// bad input.
			return int.Parse((string)a);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReadLicenseBytes(object a)
		{
			return LicenseValidator.DecryptLicense(a);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object SplitFields(object a, object b)
		{
			return ((string)a).Split((char[])b);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool FileExists(object a)
		{
			return File.Exists((string)a);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetCurrentDomain()
		{
			return AppDomain.CurrentDomain;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetBaseDirectory(object a)
		{
			return ((AppDomain)a).BaseDirectory;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatPaths(object a, object b)
		{
			// Plain concatenation, so the caller supplies the separator, as LoadLicenseText does
			// with a leading backslash.
			return (string)a + (string)b;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetSpecialFolderPath(Environment.SpecialFolder a)
		{
			return Environment.GetFolderPath(a);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReadTextFile(object a)
		{
			return File.ReadAllText((string)a);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object FromBase64(object a)
		{
			return Convert.FromBase64String((string)a);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetUtf8Encoding()
		{
			return Encoding.UTF8;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object BytesToString(object a, object b)
		{
			return ((Encoding)a).GetString((byte[])b);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object DecryptWithKeys(object a, object b, object e)
		{
			return LicenseValidator.DecryptAes(a, b, e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetPadding(object a, PaddingMode b)
		{
			((SymmetricAlgorithm)a).Padding = b;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetCipherMode(object a, CipherMode b)
		{
			((SymmetricAlgorithm)a).Mode = b;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetKeySize(object a, int b)
		{
			((SymmetricAlgorithm)a).KeySize = b;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetBlockSize(object a, int b)
		{
			((SymmetricAlgorithm)a).BlockSize = b;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetAsciiEncoding()
		{
			return Encoding.ASCII;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object StringToBytes(object a, object b)
		{
			return ((Encoding)a).GetBytes((string)b);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CreateAesDecryptor(object a, object b, object e)
		{
			return ((SymmetricAlgorithm)a).CreateDecryptor((byte[])b, (byte[])e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ReadStream(object a, object b, int e, int i)
		{
			// Returns the number of bytes read, which may be fewer than i; DecryptAes ignores it.
			return ((Stream)a).Read((byte[])b, e, i);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void InitializeDependencies()
		{
			jhnmOypoZh2o1ldsWO.StartupGuard.Initialize();
		}

		/// <summary>
		/// Still-encrypted license text; null until set or loaded.
		/// </summary>
		private string licenseText;

		/// <summary>
		/// Split result of the latest GetLicenseField call.
		/// </summary>
		private string[] fields;

		private string decryptedText;
	}
}
