/*
 * Declares the exception types raised around a dental scanner, adding no state or behaviour beyond
 * message and inner-exception forwarding to their base constructors. DentalScannerException is the
 * base for the holder-orientation, holder-not-found, plugin-installation and license exceptions,
 * so a handler for it catches those four. The cancel, triangulation and interop exceptions derive
 * straight from Exception and are not caught by such a handler.
 */
using System;

namespace DentalScanner
{
    /// <summary>
    /// Exception to be thrown when the user cancels the scanning procedure
    /// </summary>
    public class ScannerUserCancelException : Exception
    {
        public ScannerUserCancelException()
            : base()
        {
        }
    }

    /// <summary>
    /// Has only a parameterless constructor, so instances carry the runtime's default message and
    /// no inner exception.
    /// </summary>
    public class ScannerTriangulationException : Exception
    {
        public ScannerTriangulationException()
            : base()
        {
        }
    }


    public class ScannerInterOpException : Exception
    {
        public ScannerInterOpException(String message, Exception exc)
            : base(message, exc)
        {
        }
        /// <summary>
        /// Wraps another exception under the fixed message "ScannerInterOpException", so the real
        /// cause is only visible through InnerException.
        /// </summary>
        public ScannerInterOpException(Exception exc)
            : base("ScannerInterOpException", exc)
        {
        }

        public ScannerInterOpException(String message)
            : base(message)
        {
        }
        public ScannerInterOpException() : base()
        {
        }
    }
    /// <summary>
    /// Exception to be thrown when there's a problem with a dental scanner.
    /// </summary>
    public class DentalScannerException : Exception
    {
        public DentalScannerException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public DentalScannerException(string message)
            : base(message)
        {
        }

        public DentalScannerException() : base()
        {
        }
    }

    /// <summary>
    /// Deriving from DentalScannerException lets callers handle it either specifically or with the
    /// general scanner errors; it offers no constructor taking an inner exception.
    /// </summary>
    public class DentalScannerObjectHolderOrientationException : DentalScannerException
    {
       public  DentalScannerObjectHolderOrientationException(string message)
            : base(message)
        {
        }
        public DentalScannerObjectHolderOrientationException()
            : base()
        {
        }
    }

    /// <summary>
    /// Like the orientation exception, it takes only an optional message and cannot wrap a cause.
    /// </summary>
    public class DentalScannerObjectHolderNotFoundException : DentalScannerException
    {
        public DentalScannerObjectHolderNotFoundException(string message)
            : base(message)
        {
        }
        public DentalScannerObjectHolderNotFoundException()
            : base()
        {
        }
    }


    public class DentalScannerPluginInvalidInstallationException : DentalScannerException
    {
        public DentalScannerPluginInvalidInstallationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public DentalScannerPluginInvalidInstallationException(string message)
            : base(message)
        {
        }

        public DentalScannerPluginInvalidInstallationException()
            : base()
        {
        }
    }

    /// <summary>
    /// Offers the same three constructors as DentalScannerException, so a cause can be attached
    /// through the two-argument form.
    /// </summary>
    public class DentalScannerLicenseException : DentalScannerException
    {
        public DentalScannerLicenseException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public DentalScannerLicenseException(string message)
            : base(message)
        {
        }

        public DentalScannerLicenseException()
            : base()
        {
        }
    }
}
