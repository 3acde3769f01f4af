/*
 * Tests the selection history of PolygonSelectionInformation. Each AddPolygonSelection call,
 * whether given a single selection or a list, makes one group. Undo and Redo move through the
 * groups and ignore moves past either end. Adding after Undo discards the undone groups, Reset
 * clears everything, and groups copy the lists they take and hand out.
 */
using System.Collections.Generic;
using DentalScanner;
using Xunit;

namespace DentalScannerBase.Tests
{
    public class PolygonSelectionTests
    {
        [Fact]
        public void SelectionAndCtrlGroupAreUndoneAndRedone()
        {
            var history = new PolygonSelectionInformation();
            var single = new PolygonSelection();
            var ctrlGroup = new List<PolygonSelection> { new PolygonSelection(), new PolygonSelection() };
            history.AddPolygonSelection(single);
            history.AddPolygonSelection(ctrlGroup);

            // Undoing the list leaves only the single selection's group applied and current.
            history.Undo();
            Assert.Single(history.GetPolygonSelectionGroups());
            Assert.Same(single, Assert.Single(history.GetCurrent().Selections));

            history.Redo();
            Assert.Equal(2, history.GetPolygonSelectionGroups().Count);
            // Equal compares elements, because Selections hands out a copy rather than the list
            // that was added.
            Assert.Equal(ctrlGroup, history.GetCurrent().Selections);
        }

        [Fact]
        public void UndoAndRedoStopAtTheEndsOfTheHistory()
        {
            var history = new PolygonSelectionInformation();
            // On an empty history both calls are no-ops rather than errors.
            history.Redo();
            history.Undo();
            Assert.Null(history.GetCurrent());
            Assert.Empty(history.GetPolygonSelectionGroups());

            var selection = new PolygonSelection();
            history.AddPolygonSelection(selection);
            // Redo at the newest group does nothing; the first Undo removes the group, and the
            // second, past the start, is ignored, leaving no current group.
            history.Redo();
            history.Undo();
            history.Undo();
            Assert.Null(history.GetCurrent());
            history.Redo();
            // Only the first Redo has something to reapply; the second is ignored.
            history.Redo();
            Assert.Same(selection, Assert.Single(history.GetCurrent().Selections));
        }

        [Fact]
        public void NewSelectionAfterUndoDropsTheRedoEntries()
        {
            var history = new PolygonSelectionInformation();
            history.AddPolygonSelection(new PolygonSelection());
            history.AddPolygonSelection(new PolygonSelection());
            history.AddPolygonSelection(new PolygonSelection());
            history.Undo();
            history.Undo();
            var latest = new PolygonSelection();
            // Three groups with two undone leave one applied; this add drops the two undone
            // groups, so the list holds 2 and Redo has nothing left.
            history.AddPolygonSelection(latest);

            history.Redo();
            Assert.Equal(2, history.GetPolygonSelectionGroups().Count);
            Assert.Same(latest, Assert.Single(history.GetCurrent().Selections));
        }

        [Fact]
        public void FlattenedListHoldsTheAppliedGroupsInOrderAndResetClearsAll()
        {
            var history = new PolygonSelectionInformation();
            var a = new PolygonSelection();
            var b = new PolygonSelection();
            var c = new PolygonSelection();
            history.AddPolygonSelection(new List<PolygonSelection> { a, b });
            history.AddPolygonSelection(c);
            history.AddPolygonSelection(new PolygonSelection());
            history.Undo();
#pragma warning disable CS0612
            // The undone last group is excluded, and the list group is flattened in place: a, b,
            // then c.
            Assert.Equal(new[] { a, b, c }, history.GetPolygonSelections());

            history.Reset();
            // Reset also clears the redo entries, so this Redo restores nothing.
            history.Redo();
            Assert.Empty(history.GetPolygonSelections());
#pragma warning restore CS0612
            Assert.Empty(history.GetPolygonSelectionGroups());
            Assert.Null(history.GetCurrent());
        }

        [Fact]
        public void GroupCopiesTheListItIsGivenAndHandsOutCopies()
        {
            var list = new List<PolygonSelection> { new PolygonSelection() };
            var group = new PolygonSelectionGroup(list);
            list.Add(new PolygonSelection());
            group.Selections.Add(new PolygonSelection());

            // The group stays at one selection: the later add to the original list is not seen,
            // and the add through Selections went to a copy.
            Assert.Single(group.Selections);
        }
    }
}
