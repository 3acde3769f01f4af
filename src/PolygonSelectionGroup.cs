/*
 * Holds an ordered list of PolygonSelection entries that are handled as one unit, such as
 * selections added together with CTRL. Each constructor gives the group its own new list.
 */
using System.Collections.Generic;

namespace DentalScanner
{
    /// <summary>
    /// Represents a group of selections, that can be added via CTRL key.
    /// </summary>
    public class PolygonSelectionGroup
    {
        public List<PolygonSelection> _selections;
        public List<PolygonSelection> Selections
        {
            get
            {
                var selections = _selections;
                // Returns a fresh copy on each call, so callers cannot change the group through
                // it. A null _selections, possible because the field is public, yields an empty
                // list.
                return selections==null?new List<PolygonSelection>():new List<PolygonSelection>(selections);
            }
        }

        public PolygonSelectionGroup(PolygonSelection selection)
        {
            _selections = new List<PolygonSelection>();
            _selections.Add(selection);
        }

        public PolygonSelectionGroup()
        {
            _selections = new List<PolygonSelection>();
        }

        public PolygonSelectionGroup(List<PolygonSelection> selections)
        {
            // Copies the given list, so later changes to the caller's list do not affect the
            // group. A null argument throws in the List constructor.
            _selections = new List<PolygonSelection>(selections);
        }
    }
}
