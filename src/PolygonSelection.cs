using System.Collections.Generic;
using DentalBaseDotNet;

namespace DentalScanner
{
	/// <summary>
	/// Holds information about a 3-D polygon selection.
	/// </summary>
	public class PolygonSelection
	{
		/// <summary>
		/// List of polygon vertices, with points.
		/// </summary>
		public List<PolygonSelectionClick> PolygonVertices;
		/// <summary>
		/// Polygon normal.
		/// </summary>
		public Vec3 Normal;
		/// <summary>
		/// Whether the polygon is selected (for clipping).
		/// </summary>
		public bool Include;
		/// <summary>
		/// If true, this object will clip all
		/// </summary>
		public bool NeedsInversion;

	    /// <summary>
	    /// Vertices are null when the whole object is selected, and the parameterless constructor
	    /// leaves them that way.
	    /// </summary>
	    public bool IsEntireObjectSelection => PolygonVertices == null;

	    /// <summary>
		/// Creates a polygon selection with given set of vertices.
		/// </summary>
		/// <param name="vertices"></param>
		public PolygonSelection(List<PolygonSelectionClick> vertices)
		{
			// The list is kept as given, not copied, so later changes by the caller show up here.
			PolygonVertices = vertices;
		}

		/// <summary>
		/// Empty CTor.
		/// </summary>
		public PolygonSelection()
		{
		}
	}
}
