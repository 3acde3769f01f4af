using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using DentalBaseDotNet;
using DentalConfig;

namespace DentalScanner;

/// <summary>
/// Undo/redo history of selection groups. Entries 0.._posFinal are applied, and later entries can
/// be redone. -1 means nothing is applied.
/// </summary>
public class PolygonSelectionInformation
{
	private List<PolygonSelectionGroup> _finalSelections;

	private int _posFinal;

	public PolygonSelectionInformation()
	{
		_finalSelections = new List<PolygonSelectionGroup>();
		_posFinal = -1;
	}

	/// <summary>
	/// Adds after the current position and drops every redoable entry. For example, with 5 entries
	/// and pos 1, pos becomes 2, the list grows to 6, and 3 entries are removed from index 3,
	/// leaving 3.
	/// </summary>
	public void AddPolygonSelection(List<PolygonSelection> psList)
	{
		_posFinal++;
		List<PolygonSelectionGroup> finalSelections = _finalSelections;
		PolygonSelectionGroup item = new PolygonSelectionGroup(psList);
		finalSelections.Insert(_posFinal, item);
		int num = _posFinal + 1;
		if (_finalSelections.Count > num)
		{
			List<PolygonSelectionGroup> finalSelections2 = _finalSelections;
			int posFinal = _posFinal;
			int count = finalSelections2.Count;
			finalSelections2.RemoveRange(num, count - posFinal - 1);
		}
		GC.KeepAlive(this);
	}

	public void AddPolygonSelection(PolygonSelection ps)
	{
		List<PolygonSelection> list = new List<PolygonSelection>();
		list.Add(ps);
		AddPolygonSelection(list);
	}

	public PolygonSelectionGroup GetCurrent()
	{
		if (_posFinal == -1)
		{
			return null;
		}
		int num;
		int posFinal = _posFinal;
		num = posFinal + 1;
		if (_finalSelections.Count > num)
		{
			PolygonSelectionGroup result = _finalSelections[num];
			GC.KeepAlive(this);
			return result;
		}
		PolygonSelectionGroup result2 = _finalSelections[posFinal];
		GC.KeepAlive(this);
		return result2;
	}

	public void Undo()
	{
		// Stops at -1, so extra undos do nothing.
		_posFinal = Math.Max(-1, _posFinal - 1);
		GC.KeepAlive(this);
	}

	/// <summary>
	/// Stops at the last entry and does nothing on an empty history.
	/// </summary>
	public void Redo()
	{
		if (_finalSelections.Count > 0)
		{
			int num;
			int num2 = _posFinal + 1;
			num = _finalSelections.Count - 1;
			_posFinal = Math.Min(num, num2);
		}
		GC.KeepAlive(this);
	}

	[Obsolete]
	public List<PolygonSelection> GetPolygonSelections()
	{
		if (_posFinal > -1)
		{
			List<PolygonSelection> list = new List<PolygonSelection>();
			foreach (PolygonSelectionGroup item in _finalSelections.GetRange(0, _posFinal + 1))
			{
				if (item.Selections != null)
				{
					list.AddRange(item.Selections);
				}
			}
			GC.KeepAlive(this);
			return list;
		}
		return new List<PolygonSelection>();
	}

	/// <summary>
	/// Only the applied groups, as a new list. It is empty when nothing is applied.
	/// </summary>
	public List<PolygonSelectionGroup> GetPolygonSelectionGroups()
	{
		int posFinal = _posFinal;
		if (posFinal > -1)
		{
			List<PolygonSelectionGroup> result = _finalSelections.GetRange(0, posFinal + 1);
			GC.KeepAlive(this);
			return result;
		}
		return new List<PolygonSelectionGroup>();
	}

	public void Reset()
	{
		_posFinal = -1;
		_finalSelections.Clear();
		GC.KeepAlive(this);
	}
}
