using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DentalConfig;

namespace DentalScanner;

public class PolygonSelectionGroup
{
	public List<PolygonSelection> _selections;

	/// <summary>
	/// Returns a new copy on every call and never null, so changes to the result do not reach the
	/// group.
	/// </summary>
	public List<PolygonSelection> Selections
	{
		get
		{
			List<PolygonSelection> selections = _selections;
			if (selections == null)
			{
				return new List<PolygonSelection>();
			}
			return new List<PolygonSelection>(selections);
		}
	}

	public PolygonSelectionGroup(PolygonSelection selection)
	{
		List<PolygonSelection> list = new List<PolygonSelection>();
		_selections = list;
		list.Add(selection);
		GC.KeepAlive(this);
	}

	public PolygonSelectionGroup()
	{
		_selections = new List<PolygonSelection>();
	}

	/// <summary>
	/// Copies the list, so later changes to the caller's list do not reach the group. A null list
	/// throws.
	/// </summary>
	public PolygonSelectionGroup(List<PolygonSelection> selections)
	{
		_selections = new List<PolygonSelection>(selections);
	}
}
