/*
 * Keeps an undo/redo history of selection groups as a list plus a cursor, _posFinal, that points
 * at the latest applied group. Adding a group inserts it after the cursor and drops every entry
 * beyond it, so any redo history is lost. Undo and Redo only move the cursor and never remove
 * entries. Readers get the groups from index 0 through the cursor.
 */
using System;
using System.Collections.Generic;

namespace DentalScanner
{
    /// <summary>
    /// Manages a series of polygon selections performed by the user.<br/>
    /// Supports undo/redo.
    /// </summary>
    public class PolygonSelectionInformation
    {
        private List<PolygonSelectionGroup> _finalSelections;

        int _posFinal;

        public PolygonSelectionInformation()
        {
            _finalSelections = new List<PolygonSelectionGroup>();
            // A cursor of -1 means no group is applied, and GetCurrent then returns null.
            _posFinal = -1;
        }

        public void AddPolygonSelection(List<PolygonSelection> psList)
        {
            _posFinal++;

            _finalSelections.Insert(_posFinal, new PolygonSelectionGroup(psList));
            
            var oldEndIdx = _posFinal + 1;

            if (_finalSelections.Count > oldEndIdx)
            {
                // Example: with four groups and the cursor at 1 after an undo, adding inserts at
                // index 2 and gives five groups. It then removes the two entries from index 3,
                // leaving three.
                _finalSelections.RemoveRange(oldEndIdx, _finalSelections.Count - _posFinal - 1);
            }
        }

        public void AddPolygonSelection(PolygonSelection ps)
        {
            var lst = new List<PolygonSelection>();
            lst.Add(ps);

            AddPolygonSelection(lst);
        }


        public PolygonSelectionGroup GetCurrent()
        {
            if (_posFinal == -1)
            {
                return null;
            }

            return _finalSelections[_posFinal];
        }

        public void Undo()
        {
            // Clamped at -1, so extra undos do nothing. The entries stay in the list so Redo can
            // restore them.
            _posFinal = Math.Max(-1, _posFinal - 1);
        }

        public void Redo()
        {
            if (_finalSelections.Count > 0)
            {
                _posFinal = Math.Min(_finalSelections.Count - 1, _posFinal + 1);
            }
        }

        [Obsolete]
        public List<PolygonSelection> GetPolygonSelections()
        {
            if (_posFinal <= -1)
                return new List<PolygonSelection>();


            var list = _finalSelections.GetRange(0, _posFinal + 1);

            var retList = new List<PolygonSelection>();
            foreach (var pg in  list)
            {
                if (pg.Selections != null)
                    retList.AddRange(pg.Selections);
            }

            return retList;
        }


        public List<PolygonSelectionGroup> GetPolygonSelectionGroups()
        {
            if (_posFinal <= -1)
                return new List<PolygonSelectionGroup>();

            // Returns a new list holding the entries up to the cursor, so undone groups are left
            // out.
            return _finalSelections.GetRange(0, _posFinal + 1);
        }


           
        public void Reset()
        {
            _posFinal = -1;
            _finalSelections.Clear();
        }
    }
}
