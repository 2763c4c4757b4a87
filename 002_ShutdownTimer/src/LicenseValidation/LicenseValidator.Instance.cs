using System.Runtime.CompilerServices;

namespace LicenseValidation
{
	internal partial class LicenseValidator
	{
		/// <summary>
		/// Loads the stored licence text into a new validator.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void InitializeInstance(object a)
		{
			((LicenseValidator)a).LoadLicenseText();
		}
	}
}
