/*
 * Settings provider holding one flag, DentalScanner_SaveMemoryForMeshing, which the constructor
 * sets to true only when ConfigBase.Is64Bit is false.
 */
using System.Windows.Forms;
using Microsoft.Win32;

using DentalBaseDotNet;
using DentalConfig;

namespace DentalScanner
{
    public class DentalScannerSettingsProviderBase : ApplicationSettingsProviderBase
    {
        public DentalScannerSettingsProviderBase()
            : base()
        {
            DentalScanner_SaveMemoryForMeshing = !ConfigBase.Is64Bit;

        }

        public bool DentalScanner_SaveMemoryForMeshing;


    }
}
