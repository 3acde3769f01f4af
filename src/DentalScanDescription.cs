using System;
using System.Collections.Generic;
using DentalBaseDotNet;
using exoScanManager.Model;

namespace DentalScanner;

public class DentalScanDescription
{
	public ScanType ScanType;

	public ScanDataType ScanDataType;

	public ScanDefinition ScanDefinition;

	/// <summary>
	/// Nullable: a description may carry no scan volume or predefined view.
	/// </summary>
	public ABox3? ScanVolumeAxisAligned;

	public Matrix4? PredefinedViewMatrix;

	public Exception errorException;

	public IList<Tooth> Teeth;

	public string Debug_FileName;

	public bool FurtherScansRequiredInSameModel;

	public bool IsBottomSideUp;
}
