using DentalBaseDotNet;
using DentalConfig;

namespace DentalScanner;

public class DentalScannerSettingsProviderBase : ApplicationSettingsProviderBase
{
	public bool DentalScanner_SaveMemoryForMeshing;

	public DentalScannerSettingsProviderBase()
	{
		// Defaults to true only when not running as a 64-bit process, and false otherwise.
		int dentalScanner_SaveMemoryForMeshing = ((!ConfigBase.Is64Bit) ? 1 : 0);
		DentalScanner_SaveMemoryForMeshing = dentalScanner_SaveMemoryForMeshing != 0;
	}
}
