/*
 * Unit tests for the scanner base: the licence refusal when loading a plug-in, the
 * bitness-dependent meshing default, and which exception types derive from DentalScannerException.
 */
using System;
using DentalScanner;
using Xunit;

namespace DentalScannerBase.Tests
{
    public class DentalScannerTests
    {
        /// <summary>
        /// The licence check refuses every host but the licensed one, so loading a plug-in, settings,
        /// events, viewer work and the scanner defaults all stop here.
        /// </summary>
        [Fact]
        public void LoadingAScannerOutsideTheLicensedHostIsRefused()
        {
            // The refusal happens during the type's static initialization, so it surfaces wrapped
            // in TypeInitializationException.
            var refusal = Assert.Throws<TypeInitializationException>(() => DentalScanner.DentalScannerBase.CreateDentalScannerInstance("Demo"));
            Assert.Equal(typeof(DentalScanner.DentalScannerBase).FullName, refusal.TypeName);
            // Compares exact types, so the inner exception is plain Exception rather than
            // DentalScannerLicenseException.
            Assert.Equal(typeof(Exception), refusal.InnerException.GetType());
        }

        [Fact]
        public void SavingMemoryForMeshingIsTheDefaultOnlyInA32BitProcess()
        {
            // The default is true in a 32-bit process and false in a 64-bit one.
            Assert.Equal(!Environment.Is64BitProcess, new DentalScannerSettingsProviderBase().DentalScanner_SaveMemoryForMeshing);
        }

        [Fact]
        public void HolderPluginAndLicenceExceptionsAreDentalScannerExceptions()
        {
            Assert.IsAssignableFrom<DentalScannerException>(new DentalScannerObjectHolderOrientationException());
            Assert.IsAssignableFrom<DentalScannerException>(new DentalScannerObjectHolderNotFoundException());
            Assert.IsAssignableFrom<DentalScannerException>(new DentalScannerPluginInvalidInstallationException());
            Assert.IsAssignableFrom<DentalScannerException>(new DentalScannerLicenseException());
            // Interop failures sit outside the hierarchy, so catching DentalScannerException does
            // not catch them.
            Assert.False(typeof(DentalScannerException).IsAssignableFrom(typeof(ScannerInterOpException)));
        }
    }
}
