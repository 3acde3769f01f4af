/*
 * Abstract base for dental scanner plug-ins. A static factory resolves a scanner name to a plug-in
 * folder and assembly, creates the scanner type it contains, checks its version numbers, and
 * attaches the scanner configuration, icons and translations. The instance then offers many
 * capability flags and no-op operations that derived scanners override, and it routes camera,
 * texture and view changes through protected On... hooks. Button, state, error, progress and
 * finished or failed scan events are raised through Invoke... methods, which queue the call onto
 * the viewer's thread (for progress, preferably a WPF dispatcher) when called from another thread.
 * Static state is shared by all instances: the plug-in directory used by the AssemblyResolve
 * handler, and a per-type cache of settings providers.
 */
using exoScanManager.Configuration.Model;
using exoScanManager.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Utils;
using DentalData;
using DentalData.Config;
using MethodInvoker = System.Windows.Forms.MethodInvoker;

namespace DentalScanner
{
    public abstract partial class DentalScannerBase : IDisposable
    {
        public static string PolygonSelectionMarkerOnViewerObject = "PolygonSelectionXmlString";

        /// <summary>
        /// Raised synchronously on the caller's thread by InvokeScannerButtonEventHandler; unlike
        /// the other scanner events it is never marshalled to the viewer thread.
        /// </summary>
        public event DentalScannerButtonEventHandler DentalScannerButtonEvent;

        /// <summary>
        /// Raised by InvokeDentalScannerStateChanged, on the viewer's UI thread whenever a viewer
        /// is assigned.
        /// </summary>
        public event DentalScannerStateChangedEventHandler DentalScannerStateChanged;

        /// <summary>
        /// Raised by InvokeDentalScannerError; off-thread calls are queued on the viewer thread
        /// with their arguments boxed in an array.
        /// </summary>
        public event DentalScannerErrorEventHandler DentalScannerError;

        /// <summary>
        /// Progress is the only event that prefers DispatcherToTriggerGUIEventsOn over the viewer
        /// for marshalling, and it posts at Render priority.
        /// </summary>
        public event DentalScannerScanProgressChangedHandler DentalScannerScanProgressChanged;

        /// <summary>
        /// Raised by InvokeDentalScannerScanFinished, marshalled through the viewer only.
        /// </summary>
        public event DentalScannerScanFinishedHandler DentalScannerScanFinished;

        /// <summary>
        /// Raised by InvokeDentalScannerScanFailed together with the exception and any extra
        /// information, marshalled through the viewer only.
        /// </summary>
        public event DentalScannerScanFailedHandler DentalScannerScanFailed;

        /// <summary>
        /// Backing field for IsScanHolderFixationActive; the property setter calls
        /// OnScanHolderFixationActiveChanged only on a real change, so writing this field directly
        /// from a derived class skips that hook.
        /// </summary>
        protected bool m_IsScanHolderFixationActive;

        //
        // the field contains the scanner configuration, a null value mean there is no config file
        //
        protected ScannerConfiguration m_ScannerConfiguration;

        /// <summary>
        /// Backing field for CurrentArticulationOption; it holds the enum's zero value until the
        /// property is set.
        /// </summary>
        protected ArticulationOption m_CurrentArticulationOption;
        protected bool m_ArticulatorJigInstalled;
        /// <summary>
        /// Static switch shared by every scanner instance; when true, CurrentArticulationOption
        /// logs each read and write through Viewer.LogPrintf.
        /// </summary>
        protected static bool m_DebugScanManager = false;

        /// <summary>
        /// Optional WPF dispatcher, consulted only by InvokeDentalScannerScanProgressChanged; all
        /// other events marshal through m_Viewer.
        /// </summary>
        private Dispatcher m_DispatcherToTriggerGUIEventsOn;
        /// <summary>
        /// Viewer set through ViewerForScannerRendering; while it is null, SetDefaultView does
        /// nothing and the finished, failed, error and state events fire on the calling thread.
        /// </summary>
        private Viewer m_Viewer;
        private unsafe ScannerDentalBaseViewerCallbacks* m_pScannerDentalBaseViewerCallbacks;
        private double m_PointCloudRenderingSize;
        private int m_ActiveCamera;
        private bool m_IsCameraPreviewActive;
        private string _ScannerName;
        /// <summary>
        /// Boxed value holding the scan wizard's position; its concrete type is not checked in this
        /// class.
        /// </summary>
        private ValueType m_scanWizardPositionInViewer;
        private CameraMode m_cameraMode;
        /// <summary>
        /// Plug-in folder of the most recently created scanner; MyResolveEventHandler searches it
        /// first, so creating another scanner redirects dependency resolution for every scanner in
        /// the process.
        /// </summary>
        private static string m_scannerBaseResolveDir;
        private ABox3 m_ScanVolume;
        private bool m_useRawModelColoring;
        /// <summary>
        /// Set whenever a scanner is loaded from its plug-in folder, which is the path that
        /// attaches MyResolveEventHandler; CleanUpResources detaches the handler only when this is
        /// true.
        /// </summary>
        private static bool m_detachAssemblyResolveHandlerOnDispose;
        /// <summary>
        /// One shared empty read-only list, returned by SupportedTextureModes so the default does
        /// not allocate on each call.
        /// </summary>
        private static ReadOnlyCollection<TextureMode> m_emptyTextureModeCollection = new ReadOnlyCollection<TextureMode>(new List<TextureMode>());
        /// <summary>
        /// Settings provider instances keyed by their exact runtime type; GetSettings fills it
        /// lazily and ResetSettings removes single entries. Because it is static, all scanners
        /// share one provider per type.
        /// </summary>
        private static Dictionary<Type, DentalScannerSettingsProviderBase> m_settingsMapping = new Dictionary<Type, DentalScannerSettingsProviderBase>();

        /// <summary>
        /// Runs only when Dispose() was not called, since Dispose suppresses finalization; it
        /// reaches the same CleanUp path through Dispose(false).
        /// </summary>
        ~DentalScannerBase()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }
        /// <summary>
        /// Version the derived plug-in reports; CreateDentalScannerInstance rejects a plug-in whose
        /// value is lower than ScannerManagerVersion1Base, which is 3.
        /// </summary>
        public abstract int ScannerManagerVersion1Derived
        {
            get;
        }
        public abstract DevelopmentState ScannerDevelopmentState
        {
            get;
        }
        /// <summary>
        /// Current scanner state; IsStopped counts both NotPresent and Stopped as stopped.
        /// </summary>
        public abstract ScannerState State
        {
            get;
        }
        public abstract string DisplayName
        {
            get;
        }
        /// <summary>
        /// Bit flags; IsDesktopScanner, IsTactileScanner and IsIntraOralScanner each test one bit
        /// of this value.
        /// </summary>
        public abstract ScannerType ScannerType
        {
            get;
        }
        public abstract bool HasZAxisOrientation
        {
            // The U1 marshalling attribute used on bool members throughout this class marshals the
            // value as a single byte when it crosses into unmanaged code.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }
        /// <summary>
        /// ResetScanner checks this before it tries to stop a running scan.
        /// </summary>
        public abstract bool IsScannerPresent
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }
        /// <summary>
        /// The calibration entry points are supplied by each plug-in; the base adds no progress
        /// reporting or state handling around them.
        /// </summary>
        public abstract CalibrationState CalibrationCheck();
        public abstract CalibrationState Calibrate();

        /// <summary>
        /// Type initializer. It lowercases the application's company name and throws a bare
        /// Exception unless that name contains a fixed encoded string. The initializer runs on
        /// first use of the class, so a failure surfaces as a TypeInitializationException and the
        /// type stays unusable for the rest of the process.
        /// </summary>
        static DentalScannerBase()
        {
            if (!System.Windows.Forms.Application.CompanyName.ToLowerInvariant().Contains(Encoding.ASCII.GetString(Convert.FromBase64String("TWVkaXQ="))))
            {
                throw new Exception();
            }
        }

        [DllImport("mscoree.dll", EntryPoint = "StrongNameSignatureVerificationEx", CharSet = CharSet.Unicode)]
        private static extern bool StrongNameSignatureVerificationEx(
        string wszFilePath,
        byte fForceVerification,
        ref byte pfWasVerified);

        /// <summary>
        /// Process-wide cleanup: it acts only if some scanner was loaded from its plug-in folder,
        /// which is the case in which the handler was attached.
        /// </summary>
        public static void CleanUpResources()
        {
            if (m_detachAssemblyResolveHandlerOnDispose)
            {
                // this does not fail if MyResolveEventHandler is not added to the resolve event handler - so it is save to call multiple times
                AppDomain.CurrentDomain.AssemblyResolve -= MyResolveEventHandler;
            }
        }

        /// <summary>
        /// A null list is ignored; the single-object overload skips any null entries in it.
        /// </summary>
        public static void SetRenderMaterial(IList<ViewerObject> voList)
        {
            if (voList != null)
            {
                foreach (var vo in voList)
                {
                    SetRenderMaterial(vo);
                }
            }
        }

        /// <summary>
        /// Looks up the named ScanMaterial render material and, if the application settings define
        /// a backside color parameter, applies it as BackSideColorScaling before assigning the
        /// material; a null object is ignored.
        /// </summary>
        public static void SetRenderMaterial(ViewerObject vo)
        {
            if (vo != null)
            {
                var mat = ColorParams.GetRenderMaterial("ScanMaterial");
                if (ConfigBase.ApplicationSettings.ScanManagerBacksideColorParameter.HasValue)
                {
                    mat.BackSideColorScaling = ConfigBase.ApplicationSettings.ScanManagerBacksideColorParameter.Value;
                }
                vo.RenderMaterial = mat;
            }
        }

        /// <summary>
        /// For example, a scanner whose DisplayName is Abc prints as DentalScanner[Abc].
        /// </summary>
        public override string ToString()
        {
            return "DentalScanner[" + DisplayName + "]";
        }

        /// <summary>
        /// The base returns null, so no expiry date is reported.
        /// </summary>
        public virtual DateTime? TrialExpireDate
        {
            get
            {
                return null;
            }
        }

        private void OnFinalize()
        {
            CleanUp();
        }

        /// <summary>
        /// Fixed base version 3; the factory compares it against the literal 3 and requires
        /// ScannerManagerVersion1Derived to be at least this value.
        /// </summary>
        public int ScannerManagerVersion1Base { get { return 3; } }
        public static bool IsPPU
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        /// <summary>
        /// The default value Always makes ArticulationOptionsSupported offer only the standard
        /// cutting-margin option.
        /// </summary>
        [Obsolete]
        public virtual ArticulatorDoPlateScans ArticulatorDoPlateScans
        {
            get
            {
                return ArticulatorDoPlateScans.Always;
            }
        }
        /// <summary>
        /// Reads the application-wide setting on every access instead of caching it.
        /// </summary>
        public virtual bool DisableContextMenusWhenScanning
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return ConfigBase.ApplicationSettings.DentalScanner_DisableContextMenusWhenScanning;
            }
        }
        public virtual bool SupportOverviewScan
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return true;
            }
        }
        public virtual bool PonticScanRequired
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        public virtual bool IsImpressionScanSupported
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        /// <summary>
        /// The setter stores the value and calls OnScanHolderFixationActiveChanged only when the
        /// value actually changes, so assigning true twice fires the hook once.
        /// </summary>
        public virtual bool IsScanHolderFixationActive
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_IsScanHolderFixationActive;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if (m_IsScanHolderFixationActive != value)
                {
                    m_IsScanHolderFixationActive = value;
                    OnScanHolderFixationActiveChanged();
                }
            }
        }
        public virtual bool ScanEachToothAsUnregisteredExtraJawScanFile
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // A missing setting, which is null, reads as false through GetValueOrDefault.
                return ConfigBase.ApplicationSettings.ScanEachToothAsUnregisteredExtraJawScanFile.GetValueOrDefault();
            }
        }
        /// <summary>
        /// Gates the CameraMode setter: while this returns the default false, any assignment to
        /// CameraMode throws.
        /// </summary>
        public virtual bool ScannerSupportsModelAdjustmentOverCamera
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Recolors every current raw model. With UseRawModelColoring on, each model gets the color
        /// CalculateRawModelColoring returns for its list index; with it off, each model is reset
        /// to the standard scan material. The viewer redraws once after the loop, and nothing
        /// happens when CurrentRawModels is null, which is the base default.
        /// </summary>
        public void UpdateRawModelColoring()
        {
            // recolor rawmodels
            var rawModels = this.CurrentRawModels;
            if (rawModels != null)
            {
                for (int index = 0; index < rawModels.Count; ++index)
                {
                    if (UseRawModelColoring)
                    {
                        rawModels[index].SetColorDiffuseAndSpecular(CalculateRawModelColoring(index));
                    }
                    else
                    {
                        SetRenderMaterial(rawModels[index]);
                    }
                }
                // The viewer is used here without a null check, so ViewerForScannerRendering must
                // be set whenever raw models are returned.
                this.m_Viewer.EnforceDrawNow();
            }
        }
        /// <summary>
        /// Only stores the flag; the models keep their colors until UpdateRawModelColoring is
        /// called.
        /// </summary>
        public virtual bool UseRawModelColoring
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_useRawModelColoring;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_useRawModelColoring = value;
            }
        }
        /// <summary>
        /// The setter throws DentalScannerException unless ScannerSupportsModelAdjustmentOverCamera
        /// is true. When the change is allowed, it stores the new mode and calls OnCameraModeSet
        /// with the previous mode and Rect.Empty, and it ignores the hook's bool result.
        /// </summary>
        public virtual CameraMode CameraMode
        {
            get
            {
                return m_cameraMode;
            }
            set
            {
                if (!ScannerSupportsModelAdjustmentOverCamera)
                {
                    throw new DentalScannerException("CameraModeSetOnScannerNotSupportingAjustmentOverCamera");
                }
                else
                {
                    CameraMode cameraModeOld = m_cameraMode;
                    m_cameraMode = value;
                    OnCameraModeSet(value, cameraModeOld, Rect.Empty);
                }
            }
        }
        public virtual CameraMode DefaultCameraMode
        {
            get
            {
                return CameraMode.Default;
            }
        }
        /// <summary>
        /// Returns a new empty list on each call, so a caller can modify it without affecting the
        /// scanner.
        /// </summary>
        public virtual List<CameraMode> ScannerSupportedCameraAjustmentModes
        {
            get
            {
                return new List<CameraMode>();
            }
        }
        /// <summary>
        /// Unlike the CameraMode setter, this method skips the support check and passes the
        /// caller's rectangle on to OnCameraModeSet.
        /// </summary>
        public virtual void SetCameraMode(CameraMode cameraMode, Rect rect)
        {
            CameraMode cameraModeOld = m_cameraMode;
            m_cameraMode = cameraMode;
            OnCameraModeSet(cameraMode, cameraModeOld, rect);
        }

        /// <summary>
        /// Empty unless a derived scanner sets it through the protected setter; while it is empty,
        /// SetDefaultView falls back to the whole scene.
        /// </summary>
        public virtual ABox3 ScanVolume
        {
            get
            {
                return m_ScanVolume;
            }
            protected set
            {
                m_ScanVolume = value;
            }
        }
        /// <summary>
        /// The Y axis by default; SetDefaultView replaces a zero, NaN or infinite direction with
        /// this same axis.
        /// </summary>
        public virtual Vec3 ScannerFrontDirection
        {
            get
            {
                return Vec3.AxisY;
            }
        }
        public virtual bool HasScanOrScanBackup
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Null in the base; UpdateRawModelColoring treats null as nothing to recolor.
        /// </summary>
        public virtual List<ViewerObject> CurrentRawModels
        {
            get
            {
                return null;
            }
        }
        public virtual string APIVersion
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Uses the assembly that defines the runtime type, so a derived plug-in reports its own
        /// folder rather than the folder of this library.
        /// </summary>
        public virtual string ScannerDir
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetAssembly(GetType()).Location);
            }
        }
        public virtual bool IsImplantReferenceScanner
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        public virtual bool IsImplantToothNumberUnknown
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        public virtual bool IsImplantPositionScanner
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        public virtual bool IsContactPointScanningSupported
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        public virtual bool IsScanDataTriangulationRequired
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return true;
            }
        }
        public virtual bool IsScannerNetworkPossible
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        public virtual bool IsRegionOfInterestSupported
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        public virtual bool IsPolygonalRegionOfInterestSupported
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        public virtual bool IsAutoConnectSupported
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        public virtual bool IsRegionOfInterestSupportedAndRequired
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        public virtual bool HasBrightness
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        /// <summary>
        /// The base ignores writes and always reads 0.
        /// </summary>
        public virtual double Brightness
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }
        public virtual bool IsAutomaticBrightnessAdjustmentSupported
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool AutoAdjustBrightness()
        {
            return false;
        }
        public virtual bool SupportsSingleScanFromCurrentView
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        public virtual bool IsProgressEventSupported
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        public virtual bool IsMeshingProgressSupported
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        public virtual bool IsCalibrationProgressSupported
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        /// <summary>
        /// -1 signals that no progress value is available.
        /// </summary>
        public virtual double ScanProgress
        {
            get
            {
                return -1;
            }
        }
        /// <summary>
        /// True when the Desktop bit is set in ScannerType; because these properties test single
        /// bits, one scanner can report several types at once.
        /// </summary>
        public bool IsDesktopScanner
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (ScannerType & DentalScanner.ScannerType.Desktop) != DentalScanner.ScannerType.None;
            }
        }
        public bool IsTactileScanner
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (ScannerType & DentalScanner.ScannerType.Tactile) != DentalScanner.ScannerType.None;
            }
        }
        public bool IsIntraOralScanner
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (ScannerType & DentalScanner.ScannerType.IntraOral) != DentalScanner.ScannerType.None;
            }
        }
        public virtual bool NaturalTeethScanning
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
            }
        }
        public virtual bool IsCameraPreviewAvailable
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        /// <summary>
        /// The setter stores the value and notifies the hook even when the value is unchanged; the
        /// default hook refreshes the camera image while the preview is active.
        /// </summary>
        public virtual int ActiveCamera
        {
            get
            {
                return m_ActiveCamera;
            }
            set
            {
                m_ActiveCamera = value;
                OnActiveCameraSet(value);
            }
        }
        /// <summary>
        /// The setter always calls OnIsCameraPreviewActiveSet, whose default forces an immediate
        /// image update when the preview is switched on.
        /// </summary>
        public virtual bool IsCameraPreviewActive
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_IsCameraPreviewActive;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_IsCameraPreviewActive = value;
                OnIsCameraPreviewActiveSet(value);
            }
        }
        /// <summary>
        /// Decides whether a timer may refresh the camera image now. It returns false if the
        /// preview is off, if there is no initialized viewer, if mouse view interaction is active,
        /// or if any mouse button is down (the viewer's left button or any WinForms button). It
        /// also returns false while a polygon selection is in progress with at least one click
        /// placed, and true otherwise.
        /// </summary>
        public bool ViewerForScannerRendering_AllowsCameraImageUpdateByTimerNow
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (!IsCameraPreviewActive)
                {
                    return false;
                }
                Viewer viewer = this.m_Viewer;
                if (viewer != null && viewer.IsInitialized)
                {
                    if (m_Viewer.IsMouseViewIsActivated)
                    {
                        return false;
                    }
                    else if (ViewerNativeMethods.IsMouseButtonPressed(viewer.getViewerNative(), DentalBase.MouseButtons.Left) || System.Windows.Forms.Control.MouseButtons != System.Windows.Forms.MouseButtons.None)
                    {
                        return false;
                    }
                    else
                    {
                        if (viewer.PolygonSelectionMode != DentalBaseDotNet.PolygonSelectionMode.None)
                        {
                            var clicks = viewer.PolygonSelectionClicks;
                            if (clicks != null && clicks.Count > 0)
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                }
                return false;
            }
        }
        public virtual bool IsUserInteractionSupported
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return true;
            }
        }
        public virtual bool IsWaxupScanBothWaySupported
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        public virtual bool IsScanningWithEditedDataSupported
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        public virtual AdditionalScanRegistrationType AdditionalScansAreUnregistered
        {
            get
            {
                return AdditionalScanRegistrationType.None;
            }
        }
        public virtual bool PreparationScansAreExtraJawScans
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        public virtual bool IsTextureScanningSupported
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Returns the shared empty read-only collection.
        /// </summary>
        public virtual ReadOnlyCollection<TextureMode> SupportedTextureModes
        {
            get
            {
                return m_emptyTextureModeCollection;
            }
        }
        /// <summary>
        /// Non-virtual wrapper that stores nothing: reads go to GetCurrentTextureMode and writes go
        /// to OnTextureModeSet. In the base, reads always give None and writes have no effect.
        /// </summary>
        public TextureMode TextureMode
        {
            get
            {
                return GetCurrentTextureMode();
            }
            set
            {
                OnTextureModeSet(value);
            }
        }
        /// <summary>
        /// Logs every read and write while m_DebugScanManager is on.
        /// </summary>
        public virtual ArticulationOption CurrentArticulationOption
        {
            get
            {
                if (m_DebugScanManager)
                {
                    Viewer.LogPrintf("DentalScannerBase: CurrentArticulationOption = " + m_CurrentArticulationOption.ToString());
                }
                return m_CurrentArticulationOption;
            }
            set
            {
                if (m_DebugScanManager)
                {
                    Viewer.LogPrintf("DentalScannerBase: CurrentArticulationOption set to " + value.ToString());
                }
                m_CurrentArticulationOption = value;
            }
        }
        public virtual bool IsArticulatorJigInstalled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_ArticulatorJigInstalled;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_ArticulatorJigInstalled = value;
            }
        }
        /// <summary>
        /// Builds the supported options from ArticulatorDoPlateScans. The two default cases list
        /// the same two options in opposite orders, so entry order is the only difference between
        /// them. Any unlisted value yields an empty collection.
        /// </summary>
        public virtual ArticulationOptionCollection ArticulationOptionsSupported
        {
            get
            {
                // Starts from an empty array so that each case adds only its own entries.
                ArticulationOptionCollection result = new ArticulationOptionCollection(new ArticulationOption[0]);

                switch (ArticulatorDoPlateScans)
                {
                    case ArticulatorDoPlateScans.Always:
                        result.Add(ArticulationOption.StandardWithCuttingMarginLine);
                        break;

                    case ArticulatorDoPlateScans.Never:
                        result.Add(ArticulationOption.AllstarPreregisteredArticulatedLowerJawAndTransferPlate);
                        break;

                    case ArticulatorDoPlateScans.ArticulatorScanDefault:
                        result.Add(ArticulationOption.StandardWithCuttingMarginLine);
                        result.Add(ArticulationOption.AllstarPreregisteredArticulatedLowerJawAndTransferPlate);
                        break;

                    case ArticulatorDoPlateScans.TransferScanDefault:
                        result.Add(ArticulationOption.AllstarPreregisteredArticulatedLowerJawAndTransferPlate);
                        result.Add(ArticulationOption.StandardWithCuttingMarginLine);
                        break;

                    default:
                        break;
                }

                return result;
            }
        }
        public virtual bool ArticulatorTransferScanRequiresVestibularScan
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return true;
            }
        }
        public virtual bool ArticulatorTransferScanAllowsPreregisteredPreparations
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        public virtual bool OmitCuttingOnRawData
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        public virtual bool ScannerAllowScanAgainAutomatically
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        public virtual bool ScannerRequiresInfoOnUseTransferPlateWithLowerJawScans
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        public virtual bool ScannerAllowArticulatorScanning
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        public virtual bool ScannerHasSpecialArticulatorJigInsertPosition
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return true;
            }
        }
        public virtual bool ScannerAllowUsingScanManagerInfo
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool IsScanDecoratorObject(ViewerObject vo)
        {
            return false;
        }

        #region Dental Scanner plug in handling
        /// <summary>
        /// Turns a scanner name into a loaded plug-in instance, in this order: validate the name,
        /// strip a clone suffix, optionally process an update package, and load the assembly
        /// (plug-in folder first, then the entry assembly's folder). It then loads settings,
        /// creates the type DentalScannerX.DentalScannerX, checks versions, loads the .ScannerConf
        /// file, and finally loads icons and translations. Installation errors are rethrown as
        /// DentalScannerPluginInvalidInstallationException and other failures as
        /// DentalScannerException, both naming the stripped name.
        /// </summary>
        public static DentalScannerBase CreateDentalScannerInstance(string name)
        {
            // Null or empty names are rejected before any file is touched.
            if (string.IsNullOrEmpty(name))
            {
                throw new NullReferenceException("ScannerName");
            }

            // check if scanner is possible
            if (!DentalScannerHelper.IsAllowedScannerName(name))
            {
                throw new InvalidOperationException("ScannerName " + name + " is not possible in this version.");
            }

            // The full name, including any clone suffix, is kept for ScannerName and for settings
            // lookup; the stripped name selects the folder and the type.
            string originalScannerName = name;

            try
            {
                //original name in 11.x with clone name suffix -> scanner
                if (name.Contains("#"))
                {
                    var splitted = name.Split(new string[]
                    {
                        "#"
                    }, StringSplitOptions.RemoveEmptyEntries);
                    // For example, Abc#2 splits into Abc and 2, so Abc selects the plug-in.
                    // Abc#2#3 gives three parts and the name stays unchanged, as does Abc#, which
                    // leaves one part once empty entries are removed.
                    if (splitted.Length == 2)
                    {
                        name = splitted[0];
                    }
                }

                // build typename
                var pluginDir = ConfigBase.ApplicationSettings.AppDir + @"\plugins\DentalScanners\" + name;
                // Normalizes the path to an absolute one, resolving any relative parts of AppDir.
                pluginDir = new DirectoryInfo(pluginDir).FullName;

                // Set before loading so that the resolve handler can find the plug-in's
                // dependencies; the value stays set even if a later step fails.
                m_scannerBaseResolveDir = pluginDir;

                // For example, the name Abc gives the type name DentalScannerAbc, expected in
                // plugins\DentalScanners\Abc\DentalScannerAbc.dll with the class
                // DentalScannerAbc.DentalScannerAbc.
                var typeName = "DentalScanner" + name;
                var baseDir = pluginDir;
                string assemblyName = pluginDir + @"\" + typeName + @".dll";
                Assembly assembly = null;

                //
                // check for updated scanner package
                //
                if ((ConfigBase.ApplicationSettings.DentalScanners_AllowAutoDownload == true) && (!string.IsNullOrEmpty(ConfigBase.ApplicationSettings.DentalScanners_AutoDownloadFileExtension)) && (!ConfigBase.ApplicationSettings.DynamicFileRetrieverDisabled))
                {
                    // Reached only when auto-download is allowed, an extension is configured and
                    // the file retriever is enabled. The package path is the DLL path with that
                    // extension, and the package is processed only if that file exists.
                    string downloadPackagePath = System.IO.Path.ChangeExtension(assemblyName, ConfigBase.ApplicationSettings.DentalScanners_AutoDownloadFileExtension);
                    if (File.Exists(downloadPackagePath))
                    {
                        Exception handlingException = null;
                        try
                        {
                            // Any result other than UpdatesProcessed or NoChanges counts as a
                            // failure. An exception from either the processing or this check is
                            // captured and rethrown as an installation error that carries its full
                            // text.
                            DynamicFileRetriever.VersionCheckResult result = DynamicFileRetriever.ProcessWelnodorPackageSetFile(downloadPackagePath, true, true, false);
                            switch (result)
                            {
                                case DynamicFileRetriever.VersionCheckResult.UpdatesProcessed:
                                case DynamicFileRetriever.VersionCheckResult.NoChanges:
                                    break;
                                default:
                                    throw new Exception("VersionCheckResult=" + result.ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            handlingException = ex;
                        }
                        if (handlingException != null)
                        {
                            throw new DentalScannerPluginInvalidInstallationException(ConfigBase.Translation["ScannerPackageDownloadFailed: "] + handlingException.ToString());
                        }
                    }
                }
                //
                // update done
                //

                // create scanner
                var xs = new XmlSerializer(typeof(List<PolygonSelectionGroup>));

                // Fallback when the plug-in folder lacks the DLL: it looks next to the entry
                // assembly and loads by simple name through normal probing. This path neither
                // attaches the resolve handler nor sets the detach flag.
                if (!File.Exists(assemblyName))
                {
                    // deployed updated scanner?
                    assemblyName = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\" + typeName + ".dll";
                    if (!File.Exists(assemblyName))
                    {
                        throw new DentalScannerException("Scanner plugin not found with baseName=" + typeName);
                    }
                    // load scanner assembly
                    try
                    {
                        assembly = Assembly.Load(typeName);
                    }
                    catch (Exception e)
                    {
                        throw new DentalScannerPluginInvalidInstallationException("System::Reflection::Assembly::Load(baseName) failed with baseName=" + typeName, e);
                    }
                }
                else
                {
                    // Plug-in folder path. Assembly.LoadFile does not probe the file's own folder
                    // for dependencies, so the resolve handler is attached first. Removing it
                    // before adding it keeps exactly one subscription no matter how many scanners
                    // are created.
                    m_detachAssemblyResolveHandlerOnDispose = true;

                    // registered library dir for preloading
                    DLLSearchPathUtil.RegisterDLLDirectory(baseDir);

                    // this does not fail if MyResolveEventHandler is already in the resolve event handler - so it is save to call multiple times
                    AppDomain.CurrentDomain.AssemblyResolve -= MyResolveEventHandler;
                    AppDomain.CurrentDomain.AssemblyResolve += MyResolveEventHandler;
                    // load scanner assembly
                    try
                    {
                        assembly = Assembly.LoadFile(assemblyName);
                    }
                    catch (Exception e)
                    {
                        throw new DentalScannerPluginInvalidInstallationException("System::Reflection::Assembly::LoadFile(assemblyFile) failed with baseName=" + assemblyName, e);
                    }
                }

                // Runs before the scanner object is constructed, so whatever it prepares is
                // already in place when the plug-in's constructor executes.
                CreateOrUpdateSettings(assembly, typeName, baseDir, originalScannerName);

                Type type = null;
                try
                {
                    // Assembly.GetType returns null instead of throwing when the class is absent.
                    // Activator.CreateInstance then fails on the null type, and that failure is
                    // reported as being unable to create the instance.
                    type = assembly.GetType(typeName + "." + typeName);
                }
                catch (Exception e)
                {
                    throw new DentalScannerPluginInvalidInstallationException("Assembly loaded, but unable to load ScannerClass-Type", e);
                }

                // create scanner instance
                DentalScannerBase dentalScanner = null;
                try
                {
                    // The cast fails for a type that does not derive from DentalScannerBase, and
                    // that failure is reported through the same installation error.
                    dentalScanner = (DentalScannerBase)Activator.CreateInstance(type);
                }
                catch (Exception e)
                {
                    throw new DentalScannerPluginInvalidInstallationException("Assembly loaded, Scanner Type found, but unable to create scanner instance", e);
                }

                // Version gate: the base must report exactly 3 and the derived plug-in at least
                // that much. For example, a derived value of 2 is rejected, while 3 or 5 is
                // accepted.
                if (dentalScanner != null)
                {
                    //test version
                    if (3 != dentalScanner.ScannerManagerVersion1Base)
                    {
                        throw new DentalScannerPluginInvalidInstallationException("ScannerManagerVersion1Base is invalid cpp");
                    }
                    //test version
                    if (dentalScanner.ScannerManagerVersion1Derived < dentalScanner.ScannerManagerVersion1Base)
                    {
                        throw new DentalScannerPluginInvalidInstallationException("ScannerManagerVersion1Derived is invalid cpp");
                    }
                }

                // Always looked up in the plug-in folder, even when the DLL was loaded from the
                // application folder; for example, DentalScannerAbc.ScannerConf.
                string name_ScanTypes = baseDir + @"\" + typeName + ".ScannerConf";

                ScannerConfiguration scannerConfiguration = null;

                // Configuration problems do not stop creation: a load error is shown to the user
                // and the scanner continues with a null configuration.
                try
                {
                    //
                    // load the scanner configuration file
                    //
                    scannerConfiguration = ScannerConfiguration.Load(name_ScanTypes);
                }
                catch (Exception ex)
                {
                    ExoMessageBox.Show("An error occurred while loading scanner configuration file " + name_ScanTypes + "\r\n" +
                                       "Error message:\r\n" + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex));
                }

                //
                // do extended validation on scanner configuration
                //
                if (scannerConfiguration != null)
                {
                    // A configuration that lacks the required standard scan strategy is reported
                    // and discarded, so the scanner continues without a configuration.
                    if (scannerConfiguration.IsValidConfiguration == false)
                    {
                        ExoMessageBox.Show("Scanner configuration file does not contain required scan strategy for scan type \"StandardScan\"");
                        scannerConfiguration = null;
                    }
                }

                // initialize scanner internal variables
                dentalScanner._ScannerName = originalScannerName;

                // set scanner configuration
                dentalScanner.m_ScannerConfiguration = scannerConfiguration;

                // update scanner specific icons
                string iconDir = string.Format(@"{0}\icons",
                                               baseDir,
                                               name);
                // Icons and translations are optional; errors while loading them are shown as
                // information and creation still succeeds.
                if (Directory.Exists(iconDir))
                {
                    try
                    {
                        ConfigBase.Icon.Load(iconDir);
                    }
                    catch (Exception e)
                    {
                        var errorMessage = "    Error processing icon directory: {0}." + Environment.NewLine +
                                           "    ERROR: {1}";
                        errorMessage = string.Format(errorMessage,
                                                     iconDir,
                                                     ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e));

                        ExoMessageBox.Show(errorMessage,
                                                  "Info",
                                                  MessageBoxButton.OK,
                                                  MessageBoxImage.Information);
                    }
                }

                // update scanner specific locale
                string languageDatabase = string.Format(@"{0}\languages\{1}\scanner_{2}-{1}.xml",
                                                        baseDir,
                                                        ConfigBase.ApplicationSettings.LanguageId,
                                                        name);
                // For example, language id en and name Abc look for
                // languages\en\scanner_Abc-en.xml under the plug-in folder.
                if (File.Exists(languageDatabase))
                {
                    try
                    {
                        ConfigBase.Translation.Load(languageDatabase);
                    }
                    catch (Exception e)
                    {
                        var errorMessage = "    Error loading language database file: {0}." + Environment.NewLine +
                                           "    ERROR: {1}";
                        errorMessage = string.Format(errorMessage,
                                                     languageDatabase,
                                                     ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e));

                        ExoMessageBox.Show(errorMessage,
                                                  "Info",
                                                  MessageBoxButton.OK,
                                                  MessageBoxImage.Information);
                    }
                }

                return dentalScanner;
            }
            catch (DentalScannerPluginInvalidInstallationException e)
            {
                // An installation error keeps its specific type when it is wrapped with the
                // scanner name.
                throw new DentalScannerPluginInvalidInstallationException("Could not create scanner :" + name, e);
            }
            catch (Exception e)
            {
                // Every other exception, including the plug-in-not-found DentalScannerException
                // raised above, is wrapped in a new DentalScannerException. The name checks sit
                // outside the try block and propagate unwrapped.
                throw new DentalScannerException("Could not create scanner :" + name, e);
            }
        }
        #endregion

        /// <summary>
        /// Orients the viewer relative to ScannerFrontDirection. It normalizes the front, takes up
        /// as world Z projected onto the plane perpendicular to the front, and takes side as front
        /// cross up. Default tilts the view 45 degrees about the side axis and Front tilts it 90
        /// degrees; any other direction, such as Top, applies no rotation. The negated, rotated
        /// axes go to the viewer, which then zooms to or centers on the scan volume, or on the
        /// scene if the volume is empty, and redraws.
        /// </summary>
        protected virtual void SetDefaultView([MarshalAs(UnmanagedType.U1)] bool zoomToScanVolume, ViewDirection viewDirection)
        {
            if (m_Viewer != null)
            {
                Vec3 front = ScannerFrontDirection;
                if (front.isNaN_Or_Infinity || front.isZeroVector)
                {
                    front = Vec3.AxisY;
                }
                front.Normalize();

                // A plane through the origin with the front as its normal; projecting Z onto it
                // removes Z's front component. For example, a front of +Y leaves up as +Z and side
                // as Y cross Z, which is +X.
                CPlane plane = new CPlane(front, 0.0);
                Vec3 up = plane.projectVector(Vec3.AxisZ).GetNormalized();
                Vec3 side = front.Cross(up);

                Matrix4 rotation = Matrix4.Identity;
                if (viewDirection == ViewDirection.Default)
                {
                    // The angle is -45 degrees in radians, 45 / -180 times pi, about -0.785.
                    rotation = Matrix4.Rotation(side, 45.0 / -180.0 * Math.PI);
                }
                else if (viewDirection == ViewDirection.Front)
                {
                    rotation = Matrix4.Rotation(side, 90.0 / -180.0 * Math.PI);
                }

                Vec3 viewUp = rotation * -up;
                Vec3 viewFront = rotation * -front;
                Vec3 viewSide = rotation * -side;
                m_Viewer.SetViewAxes(viewSide, viewFront, viewUp);

                // With zoom, the view fits the scan volume or the whole scene. Without zoom, only
                // the view center moves, and it stays where it is if both boxes are empty.
                if (zoomToScanVolume)
                {
                    if (!ScanVolume.IsEmpty)
                    {
                        m_Viewer.ZoomToBox(ScanVolume);
                    }
                    else
                    {
                        m_Viewer.ZoomToFullScene();
                    }
                }
                else
                {
                    if (!ScanVolume.IsEmpty)
                    {
                        m_Viewer.SetViewCenter(ScanVolume.Center);
                    }
                    else if (!m_Viewer.SceneBox.IsEmpty)
                    {
                        m_Viewer.SetViewCenter(m_Viewer.SceneBox.Center);
                    }
                }
                m_Viewer.EnforceDrawNow();
            }
        }

        public void SetDefaultView([MarshalAs(UnmanagedType.U1)] bool zoomToScanVolume)
        {
            SetDefaultView(zoomToScanVolume, ViewDirection.Default);
        }

        public void SetViewFromTop([MarshalAs(UnmanagedType.U1)] bool zoomToScanVolume)
        {
            SetDefaultView(zoomToScanVolume, ViewDirection.Top);
        }

        public void SetViewFromFront([MarshalAs(UnmanagedType.U1)] bool zoomToScanVolume)
        {
            SetDefaultView(zoomToScanVolume, ViewDirection.Front);
        }

        /// <summary>
        /// Stops a scan only when the scanner is present and not already stopped, then always
        /// discards; the results of both calls are ignored.
        /// </summary>
        public virtual void ResetScanner()
        {
            if (IsScannerPresent && !IsStopped)
            {
                StopScan();
            }
            DiscardScan();
        }

        /// <summary>
        /// As the parameter name states, false marks a key-down and true a key-up; a null value is
        /// passed through unchanged.
        /// </summary>
        public void InvokeScannerButtonEventHandler(ScannerKey key, bool? downEvent_false_upEvent_true)
        {
            // The delegate is copied to a local first, so a handler that unsubscribes between the
            // null check and the call cannot cause a null invocation.
            var handler = DentalScannerButtonEvent;
            if (handler != null)
            {
                handler(this, key, downEvent_false_upEvent_true);
            }
        }

        /// <summary>
        /// When called from a thread other than the viewer's, it posts itself asynchronously to the
        /// viewer thread and returns at once. Otherwise, or when there is no viewer, it raises the
        /// event on the current thread.
        /// </summary>
        public void InvokeDentalScannerStateChanged()
        {
            Viewer viewer = m_Viewer;
            if (viewer != null && viewer.InvokeRequired)
            {
                m_Viewer.BeginInvoke(new MethodInvoker(InvokeDentalScannerStateChanged));
            }
            else
            {
                var handler = DentalScannerStateChanged;
                if (handler != null)
                {
                    handler(this);
                }
            }
        }

        /// <summary>
        /// Static trampoline with the same signature as DentalScannerErrorEventHandler, so it can
        /// be posted through BeginInvoke with the scanner as its first argument; a null scanner is
        /// ignored.
        /// </summary>
        public static void _InvokeDentalScannerError(DentalScannerBase scanner, Exception exception, object possibleAdditionalInformation)
        {
            if (scanner != null)
            {
                scanner.InvokeDentalScannerError(exception, possibleAdditionalInformation);
            }
        }

        /// <summary>
        /// Off-thread calls are queued on the viewer thread, and the caller does not wait for the
        /// handlers to run.
        /// </summary>
        public void InvokeDentalScannerError(Exception exception, object possibleAdditionalInformation)
        {
            Viewer viewer = m_Viewer;
            if (viewer != null && viewer.InvokeRequired)
            {
                var args = new object[] { this, exception, possibleAdditionalInformation };
                m_Viewer.BeginInvoke(new DentalScannerErrorEventHandler(_InvokeDentalScannerError), args);
            }
            else
            {
                var handler = DentalScannerError;
                if (handler != null)
                {
                    handler(this, exception, possibleAdditionalInformation);
                }
            }
        }

        public static void _InvokeDentalScannerScanProgressChanged(DentalScannerBase scanner, double scanProgress)
        {
            if (scanner != null)
            {
                scanner.InvokeDentalScannerScanProgressChanged(scanProgress);
            }
        }

        /// <summary>
        /// Either a WPF dispatcher or the viewer can marshal progress. If either one reports the
        /// wrong thread, the call is queued on the dispatcher at Render priority when a dispatcher
        /// is set, and on the viewer otherwise. When both are absent, or both report the current
        /// thread, the handlers run synchronously.
        /// </summary>
        public void InvokeDentalScannerScanProgressChanged(double scanProgress)
        {
            Dispatcher dispatcher = m_DispatcherToTriggerGUIEventsOn;
            Viewer viewer = m_Viewer;
            if ((dispatcher != null && !dispatcher.CheckAccess()) || (viewer != null && viewer.InvokeRequired))
            {
                var args = new object[] { this, scanProgress };
                dispatcher = m_DispatcherToTriggerGUIEventsOn;
                if (dispatcher != null)
                {
                    dispatcher.BeginInvoke(new DentalScannerScanProgressChangedHandler(_InvokeDentalScannerScanProgressChanged), DispatcherPriority.Render, args);
                }
                else
                {
                    m_Viewer.BeginInvoke(new DentalScannerScanProgressChangedHandler(_InvokeDentalScannerScanProgressChanged), args);
                }
            }
            else
            {
                var handler = DentalScannerScanProgressChanged;
                if (handler != null)
                {
                    handler(this, scanProgress);
                }
            }
        }

        public static void _InvokeDentalScannerScanFinished(DentalScannerBase scanner, DentalScanDescription dentalScanDescription)
        {
            if (scanner != null)
            {
                scanner.InvokeDentalScannerScanFinished(dentalScanDescription);
            }
        }

        /// <summary>
        /// DispatcherToTriggerGUIEventsOn has no effect on the finished and failed events; only the
        /// viewer decides where they run.
        /// </summary>
        public void InvokeDentalScannerScanFinished(DentalScanDescription dentalScanDescription)
        {
            Viewer viewer = m_Viewer;
            if (viewer != null && viewer.InvokeRequired)
            {
                var args = new object[] { this, dentalScanDescription };
                m_Viewer.BeginInvoke(new DentalScannerScanFinishedHandler(_InvokeDentalScannerScanFinished), args);
            }
            else
            {
                var handler = DentalScannerScanFinished;
                if (handler != null)
                {
                    handler(this, dentalScanDescription);
                }
            }
        }

        public static void _InvokeDentalScannerScanFailed(DentalScannerBase scanner, DentalScanDescription dentalScanDescription, Exception exception, object possibleAdditionalInformation)
        {
            if (scanner != null)
            {
                scanner.InvokeDentalScannerScanFailed(dentalScanDescription, exception, possibleAdditionalInformation);
            }
        }

        public void InvokeDentalScannerScanFailed(DentalScanDescription dentalScanDescription, Exception exception, object possibleAdditionalInformation)
        {
            Viewer viewer = m_Viewer;
            if (viewer != null && viewer.InvokeRequired)
            {
                var args = new object[] { this, dentalScanDescription, exception, possibleAdditionalInformation };
                m_Viewer.BeginInvoke(new DentalScannerScanFailedHandler(_InvokeDentalScannerScanFailed), args);
            }
            else
            {
                var handler = DentalScannerScanFailed;
                if (handler != null)
                {
                    handler(this, dentalScanDescription, exception, possibleAdditionalInformation);
                }
            }
        }

        /// <summary>
        /// The base leaves writeToThisObject untouched and ignores both the triangulate flag and
        /// the watchdog.
        /// </summary>
        public virtual void CreateModel(ViewerObject writeToThisObject, [MarshalAs(UnmanagedType.U1)] bool triangulate, AsyncOperationWatchDog watchDog)
        {
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool RestoreScanBackup()
        {
            return false;
        }
        /// <summary>
        /// Consulted only when progress events are raised.
        /// </summary>
        public Dispatcher DispatcherToTriggerGUIEventsOn
        {
            get
            {
                return m_DispatcherToTriggerGUIEventsOn;
            }
            set
            {
                m_DispatcherToTriggerGUIEventsOn = value;
            }
        }
        /// <summary>
        /// Always ends with a backslash, as in AppDir\plugins\DentalScanners\.
        /// </summary>
        public string DentalScannersBaseDir
        {
            get
            {
                return ConfigBase.ApplicationSettings.AppDir + @"\plugins\DentalScanners" + @"\";
            }
        }
        /// <summary>
        /// Prefers the name stored by the factory, which keeps any clone suffix. Otherwise it takes
        /// the runtime type name and removes a leading DentalScanner, compared case-insensitively;
        /// for example, a type named DentalScannerAbc without a stored name yields Abc.
        /// </summary>
        public string ScannerName
        {
            get
            {
                // load scanner name from instance
                if (!string.IsNullOrEmpty(_ScannerName))
                {
                    return _ScannerName;
                }

                // load scanner name from type
                var scannerName = GetType().Name;
                var scannerPrefix = "DentalScanner";

                // remove prefix
                if (scannerName.ToLowerInvariant().StartsWith(scannerPrefix.ToLowerInvariant()))
                    scannerName = scannerName.Substring(scannerPrefix.Length);

                return scannerName;
            }
        }
        /// <summary>
        /// The setter always stores the value and passes the new and previous values to
        /// OnscanWizardPositionInViewerChanged, even when they are equal.
        /// </summary>
        public ValueType ScanWizardPositionInViewer
        {
            get
            {
                return m_scanWizardPositionInViewer;
            }
            set
            {
                ValueType scanWizardPositionInViewerOld = m_scanWizardPositionInViewer;
                m_scanWizardPositionInViewer = value;
                OnscanWizardPositionInViewerChanged(value, scanWizardPositionInViewerOld);
            }
        }
        public virtual void OnViewerDrawObjectsBefore()
        {
        }
        public virtual void OnViewerDrawHudAfter()
        {
        }
        public virtual bool ScannerDeliversTrianglePatchesInsteadOfPointClouds
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }
        public double PointCloudRenderingSize
        {
            get
            {
                return m_PointCloudRenderingSize;
            }
            set
            {
                m_PointCloudRenderingSize = value;
            }
        }
        /// <summary>
        /// Null means the base cannot tell whether the current view is scannable.
        /// </summary>
        public virtual Nullable<bool> IsScannableFromCurrentView(Matrix4 mat)
        {
            return null;
        }
        /// <summary>
        /// Null means no estimate is available; the ref outputs are left as they were passed in.
        /// </summary>
        public virtual Nullable<bool> EstimateScanFromViewRotatationAngles(Matrix4 matView, ref int out_a, ref int out_b)
        {
            return null;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool MoveTo(int a, int b)
        {
            return false;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SetRegionOfInterestByPreviewScan(ViewerObject before, ViewerObject after)
        {
            return false;
        }
        /// <summary>
        /// Delegates to the two-argument overload with a null before scan.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SetRegionOfInterestByPreviewScan(ViewerObject after)
        {
            return SetRegionOfInterestByPreviewScan(null, after);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool ClearRegionOfInterest()
        {
            return false;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SetSelectionByPolygon(List<PolygonSelectionGroup> polygonSelectionGroups)
        {
            return false;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool InitScannerInterface()
        {
            return true;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool InitScannerInterfaceParameters(string ScannerName, string HostNameOrNullForDefault, int portOr0ForDefault)
        {
            return true;
        }
        /// <summary>
        /// Counts NotPresent as stopped as well, so an absent scanner never receives StopScan from
        /// ResetScanner.
        /// </summary>
        public virtual bool IsStopped
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return State == ScannerState.NotPresent || State == ScannerState.Stopped;
            }
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool StartScan(DentalScanDescription desc)
        {
            return false;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SimulateScanningForDebugging()
        {
            return false;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool StopScan()
        {
            return false;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool DiscardScan()
        {
            return false;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool PauseScan()
        {
            return false;
        }
        /// <summary>
        /// The default maps to MoveHome, which the base reports as unsupported by returning false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool ResetAxisPositions([MarshalAs(UnmanagedType.U1), In] bool async)
        {
            return this.MoveHome(async);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool MoveHome([MarshalAs(UnmanagedType.U1), In] bool async)
        {
            return false;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool ForceCameraImageUpdate([MarshalAs(UnmanagedType.U1), In] bool evenWhenScannerIsNotStopped)
        {
            return false;
        }
        /// <summary>
        /// Plain store; assigning a different viewer changes the thread that later events are
        /// marshalled to.
        /// </summary>
        public Viewer ViewerForScannerRendering
        {
            get
            {
                return m_Viewer;
            }
            set
            {
                m_Viewer = value;
            }
        }
        public virtual void ApplyCutToPointCloud(ViewerObject vo)
        {
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool MoveToArticulatorJigInsertPosition()
        {
            return false;
        }
        protected virtual void OnScanHolderFixationActiveChanged()
        {
        }
        /// <summary>
        /// While the preview is active, forces a camera image refresh, passing false so the refresh
        /// is requested only under the scanner-stopped condition.
        /// </summary>
        protected virtual void OnActiveCameraSet(int cameraId)
        {
            if (IsCameraPreviewActive == true)
            {
                ForceCameraImageUpdate(false);
            }
        }
        protected virtual void OnIsCameraPreviewActiveSet([MarshalAs(UnmanagedType.U1), In] bool isCameraPreviewActive)
        {
            if (isCameraPreviewActive == true)
            {
                ForceCameraImageUpdate(false);
            }
        }
        protected virtual void OnscanWizardPositionInViewerChanged(ValueType newRectangle, ValueType oldRectangle)
        {
        }
        /// <summary>
        /// Both camera mode setters in this class ignore the return value.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected virtual bool OnCameraModeSet(CameraMode cameraModeNew, CameraMode cameraModeOld, Rect rect)
        {
            return true;
        }
        protected virtual TextureMode GetCurrentTextureMode()
        {
            return TextureMode.None;
        }
        protected virtual void OnTextureModeSet(TextureMode newTextureMode)
        {
        }
        /// <summary>
        /// Builds the rotation from the scan strategy for the description's scan type, or from the
        /// standard strategy. It applies X, then Y, then Z as successive right multiplications and
        /// skips zero angles. Without a configuration or strategy it returns identity, and
        /// scanDescr must not be null whenever a configuration exists.
        /// </summary>
        protected virtual Matrix4 GetRotationMatrix(DentalScanDescription scanDescr)
        {
            Matrix4 result = Matrix4.Identity;
            if (m_ScannerConfiguration != null)
            {
                ScanStrategy strategyForScanTypeOrStandard = m_ScannerConfiguration.GetStrategyForScanTypeOrStandard(scanDescr.ScanType);
                if (strategyForScanTypeOrStandard != null)
                {
                    int rotX = strategyForScanTypeOrStandard.RotX; //rotation in degrees
                    int rotY = strategyForScanTypeOrStandard.RotY;
                    int rotZ = strategyForScanTypeOrStandard.RotZ;
                    if (rotX != 0)
                    {
                        // Converts degrees to radians; for example, RotX = 90 gives 90 / 180 times
                        // pi, about 1.571 radians about X.
                        result *= Matrix4.Rotation(Vec3.AxisX, (float)(rotX / 180.0 * (float)Math.PI));
                    }
                    if (rotY != 0)
                    {
                        result *= Matrix4.Rotation(Vec3.AxisY, (float)(rotY / 180.0 * (float)Math.PI));
                    }
                    if (rotZ != 0)
                    {
                        result *= Matrix4.Rotation(Vec3.AxisZ, (float)(rotZ / 180.0 * (float)Math.PI));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Cache entry for the base provider type itself, separate from the entry of any derived
        /// provider type.
        /// </summary>
        protected static DentalScannerSettingsProviderBase ScannerSettings
        {
            get
            {
                return GetSettings<DentalScannerSettingsProviderBase>();
            }
        }

        /// <summary>
        /// Creates the provider for T on first request with its public parameterless constructor,
        /// without which Activator throws, and returns that same instance on every later call.
        /// </summary>
        protected static T GetSettings<T>() where T : DentalScannerSettingsProviderBase
        {
            System.Type tp = typeof(T);

            if (!m_settingsMapping.ContainsKey(tp))
            {
                m_settingsMapping.Add(tp, (DentalScannerSettingsProviderBase)Activator.CreateInstance(tp));
            }

            return (T)m_settingsMapping[tp];
        }

        /// <summary>
        /// Removes the cached instance of the argument's exact type, so the next GetSettings call
        /// creates a fresh one. An instance of a derived type does not clear the base-type entry,
        /// and null or uncached types are ignored.
        /// </summary>
        protected static void ResetSettings(DentalScannerSettingsProviderBase settingsInstance)
        {
            if (settingsInstance != null)
            {
                var type = settingsInstance.GetType();
                m_settingsMapping.Remove(type);
            }
        }

        /// <summary>
        /// Resolves assemblies the runtime could not find. It returns null for resource satellites
        /// or when no plug-in folder is recorded. Otherwise it looks for the simple name as a .dll,
        /// then as an .exe, first in the recorded plug-in folder and then in this library's folder,
        /// and loads the first match with LoadFrom. A load failure is reported through
        /// ErrorReporting and yields null, leaving the runtime to raise its usual error.
        /// </summary>
        static Assembly MyResolveEventHandler(object sender, ResolveEventArgs args)
        {
            if (m_scannerBaseResolveDir == null)
            {
                return null;
            }

            Assembly resolvedAssembly = null;

            if (args != null && !string.IsNullOrEmpty(args.Name))
            {
                // For example, a request for Foo.Core with Culture=neutral gives the simple name
                // Foo.Core, so the file sought is Foo.Core.dll.
                var name = args.Name.Split(new[]
                {
                    ","
                }, StringSplitOptions.None)[0];

                // Satellite resource assemblies are never served from these folders.
                var an = new AssemblyName(args.Name);
                if (an.Name.EndsWith(".resources"))
                {
                    return null;
                }

                string filePath = null;

                // try default scanner dir
                var baseDir = m_scannerBaseResolveDir;
                if (baseDir != null)
                {
                    filePath = Path.Combine(baseDir, string.Format("{0}.{1}", name, "dll"));
                    if (!File.Exists(filePath))
                    {
                        // fallback to .exe - in case a name was transported
                        var filePathdotExe = Path.ChangeExtension(filePath, ".exe");
                        if (File.Exists(filePathdotExe))
                        {
                            filePath = filePathdotExe;
                        }
                        else
                        {
                            filePath = null;
                        }
                    }
                }

                // else try app exe dir
                if (filePath == null)
                {
                    // The second location is the folder of the assembly that contains this class.
                    baseDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    filePath = Path.Combine(baseDir, string.Format("{0}.{1}", name, "dll"));
                    if (!File.Exists(filePath))
                    {
                        // fallback to .exe - in case a name was transported
                        var filePathdotExe = Path.ChangeExtension(filePath, ".exe");
                        if (File.Exists(filePathdotExe))
                        {
                            filePath = filePathdotExe;
                        }
                        else
                        {
                            filePath = null;
                        }
                    }
                }
                if (filePath == null)
                {
                    return null;
                }
                try
                {
                    resolvedAssembly = Assembly.LoadFrom(filePath);
                }
                catch (Exception e)
                {
                    ErrorReporting.HandleException(new Exception("DentalScannerBase: Could not load existing assembly: " + filePath, e), false);
                }
            }
            return resolvedAssembly;
        }

        /// <summary>
        /// Maps settings files to the alias each is loaded with. It adds three plug-in files: the
        /// plug-in's default settings and settings in its config folder, and its settings in the
        /// application config folder. Unless scannerSpecificOnly is true, it also adds the
        /// application defaults, the application settings and the per-user settings under the
        /// ApplicationSettingsProviderCAD alias. Paths are dictionary keys, so two entries that
        /// resolve to the same path make Add throw; for example, plug-in Abc gives
        /// config\scanner-Abc-settings.xml.
        /// </summary>
        static Dictionary<string, string> BuildSettingFileList(string pluginDir, string pluginName, [MarshalAs(UnmanagedType.U1)] bool scannerSpecificOnly)
        {
            var result = new Dictionary<string, string>();

            var pluginConfigDir = Path.Combine(pluginDir, "config");
            var prefix = string.Format("scanner-{0}", pluginName);

            // scanner specific default settings
            result.Add(Path.Combine(pluginConfigDir, prefix + "-defaultsettings.xml"), null);

            // scanner specific settings
            result.Add(Path.Combine(pluginConfigDir, prefix + "-settings.xml"), null);

            // scanner specific settings in the application config dir
            var configDir = ConfigBase.ApplicationSettings.ConfigDir;
            result.Add(Path.Combine(configDir, prefix + "-settings.xml"), null);

            if (!scannerSpecificOnly)
            {
                result.Add(Path.Combine(configDir, "defaultsettings.xml"), "ApplicationSettingsProviderCAD");
                result.Add(Path.Combine(configDir, "settings.xml"), "ApplicationSettingsProviderCAD");
                result.Add(Path.Combine(ConfigBase.ApplicationSettings.UserSettingsDirectory, @"DentalCAD\usersettings.xml"), "ApplicationSettingsProviderCAD");
            }

            return result;
        }

        /// <summary>
        /// This overload includes the application-wide and user files.
        /// </summary>
        static Dictionary<string, string> BuildSettingFileList(string pluginDir, string pluginName)
        {
            return BuildSettingFileList(pluginDir, pluginName, false);
        }

        /// <summary>
        /// Loads one file into the provider if it exists, with the alias, when not null, as the
        /// only accepted alias. A missing file is skipped silently and a load error is only traced,
        /// so one bad file does not stop the caller.
        /// </summary>
        static void UpdateSettingsFromFile(DentalScannerSettingsProviderBase settingsInstance, string path, string alias)
        {
            ISet<string> aliases = new HashSet<string>();

            if (alias != null)
            {
                aliases.Add(alias);
            }
            try
            {
                if (File.Exists(path))
                {
                    ApplicationSettingsProviderBase.LoadOrUpdateApplicationSettings(path, settingsInstance, null, null, aliases, false);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error processing " + path + " with alias " + alias + ". Error: " + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e));
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both Dispose() and the finalizer reach CleanUp; the disposing flag is not passed on,
            // so CleanUp runs the same way from either path.
            CleanUp();
        }

        /// <summary>
        /// Releases unmanaged and managed resources.
        /// </summary>
        public void Dispose()
        {
            // Finalization is suppressed after cleanup, so the finalizer does not run CleanUp a
            // second time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
