using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DentalBaseDotNet;
using DentalConfig;
using exoScanManager.Model;

namespace DentalScanner;

/// <summary>
/// A selection made on a scanned object. When PolygonVertices is null it stands for the whole
/// object rather than a polygon.
/// </summary>
public class PolygonSelection
{
	public List<PolygonSelectionClick> PolygonVertices;

	public Vec3 Normal;

	public bool Include;

	public bool NeedsInversion;

	public bool IsEntireObjectSelection => PolygonVertices == null;

	public PolygonSelection(List<PolygonSelectionClick> vertices)
	{
		PolygonVertices = vertices;
	}

	/// <summary>
	/// Leaves PolygonVertices null, so this makes an entire-object selection.
	/// </summary>
	public PolygonSelection()
	{
	}
}
