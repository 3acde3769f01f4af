/*
 * Declares the value types and event signatures shared by scanners and their hosts: state and
 * option enums, a preference-ordered list of articulation options, and delegates for button,
 * state, error, progress, finish and failure events. Each delegate receives the scanner that
 * raised the event.
 */
using System;
using System.Collections.Generic;

namespace DentalScanner
{
    /// <summary>
    /// Kind of scanner; a scanner may be of several kinds at once.
    /// </summary>
    [Flags]
    public enum ScannerType
    {
        /// <summary>
        /// None is zero, so a flag set with no bits set compares equal to it.
        /// </summary>
        None = 0,
        Desktop = 1,
        Tactile = 2,
        /// <summary>
        /// Each value is a single bit, so kinds combine: Desktop | IntraOral is 5.
        /// </summary>
        IntraOral = 4
    }

    public enum ScannerState
    {
        /// <summary>
        /// As the first member it is zero, so default(ScannerState) is NotPresent.
        /// </summary>
        NotPresent,
        Stopped,
        Scanning
    }

    public enum DevelopmentState
    {
        Development,
        Release
    }

    public enum CalibrationState
    {
        /// <summary>
        /// Being zero, NotCalibrated is the default(CalibrationState).
        /// </summary>
        NotCalibrated,
        Calibrated,
        Failed
    }

    public enum CameraMode
    {
        Default
    }

    public enum TextureMode
    {
        None
    }

    public enum ArticulationOption
    {
        StandardWithCuttingMarginLine,
        AllstarPreregisteredArticulatedLowerJawAndTransferPlate
    }

    public enum ArticulatorDoPlateScans
    {
        Always,
        Never,
        ArticulatorScanDefault,
        TransferScanDefault
    }

    public enum AdditionalScanRegistrationType
    {
        None
    }

    public enum ViewDirection
    {
        Default,
        Top,
        Front
    }

    public enum ScannerKey
    {
        Start,
        Stop
    }

    /// <summary>
    /// The articulation options a scanner supports, in order of preference.
    /// </summary>
    public class ArticulationOptionCollection : List<ArticulationOption>
    {
        /// <summary>
        /// Copies the array in order; a null array makes the List constructor throw
        /// ArgumentNullException.
        /// </summary>
        public ArticulationOptionCollection(ArticulationOption[] options)
            : base(options)
        {
        }
    }

    /// <summary>
    /// The flag is nullable, so a handler must cope with null as well as the down and up values.
    /// </summary>
    public delegate void DentalScannerButtonEventHandler(DentalScannerBase scanner, ScannerKey key, bool? downEvent_false_upEvent_true);

    public delegate void DentalScannerStateChangedEventHandler(DentalScannerBase scanner);

    public delegate void DentalScannerErrorEventHandler(DentalScannerBase scanner, Exception exception, object possibleAdditionalInformation);

    public delegate void DentalScannerScanProgressChangedHandler(DentalScannerBase scanner, double scanProgress);

    public delegate void DentalScannerScanFinishedHandler(DentalScannerBase scanner, DentalScanDescription dentalScanDescription);

    /// <summary>
    /// A failure carries both the scan description and the exception, unlike the error event, which
    /// has no description.
    /// </summary>
    public delegate void DentalScannerScanFailedHandler(DentalScannerBase scanner, DentalScanDescription dentalScanDescription, Exception exception, object possibleAdditionalInformation);

    /// <summary>
    /// Native block of viewer callbacks that a scanner is reached through.
    /// </summary>
    internal struct ScannerDentalBaseViewerCallbacks
    {
    }
}
