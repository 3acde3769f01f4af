using DentalBaseDotNet;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using exoScanManager.Model;

namespace DentalScanner
{
	/// <summary>
	/// Result of a scan as handed back by a plugin. Only ScanVolumeAxisAligned and
	/// PredefinedViewMatrix are documented as optional. A failure is reported through
	/// errorException rather than by prompting the user, and it is checked where the scan is
	/// received.
	/// </summary>
	public class DentalScanDescription
	{

		/// <summary>
		/// ScanType of dental scan
		/// </summary>
		public ScanType ScanType;

		/// <summary>
		/// ScandataType of dental scan
		/// </summary>
		public ScanDataType ScanDataType;


		/// <summary>
		/// Scan definition for a dental scan
		/// </summary>
		public exoScanManager.Model.ScanDefinition ScanDefinition = null;


		/// <summary>
		/// Optional, can be null, axis aligned scan volume.
		/// </summary>
		public ABox3? ScanVolumeAxisAligned;

		/// <summary>
		/// Optional, if nullable the scanner implementation can decide what view matrix to take. 
		/// If the matrix is avaiable, it is used to define the view on the scan data and models.
		/// </summary>
		public Matrix4? PredefinedViewMatrix = null;

		/// <summary>
		/// Error encountered during operation. It's not the responability of the scanner implementation 
		/// to prompt the user for this information. 
		/// Prompting is done on another stage, where the scan is received from the plugin, and 
		/// is checked for validity.
		/// </summary>
		public Exception errorException;


		/// <summary>
		/// Gets the potential teeth being processed in the scan.
		/// </summary>
		public IList<exoScanManager.Model.Tooth> Teeth;

		/// <summary>
		/// Gets the debug name, in external scenarios where dumping scans are neccessary.
		/// </summary>
		public string Debug_FileName;

		/// <summary>
		/// Gets whether a future scan of another area from the same patient, will be
		/// processed in the same screen. This could indicate that the current scannerd data is not a 
		/// final scan.
		/// <br/>It may also indicate that the scan the CAD software took is not the final case result.
		/// </summary>
		public bool FurtherScansRequiredInSameModel;

		/// <summary>
		/// The CAD software expects the final case (i.e. the scan result) to be with the jaw with the bottom down.
		/// This means that for the upper jaw, the teeth will be looking upwards, and vice-versa.
		/// If this parameter is false, the scan data will be used as is, to get the final result.
		/// <br/>Otherwise, it will be turned around so that the jaw should look up.
		/// </summary>
		public bool IsBottomSideUp;
	}
}
