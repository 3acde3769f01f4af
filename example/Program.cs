/*
 * Plays the host's part in a console demo: records two selection groups, steps the history back
 * and forward, prints the applied groups, then tries to create the scanner named by the first
 * argument and reports the outcome as the exit code.
 */
using System;
using System.Collections.Generic;
using DentalBaseDotNet;
using DentalScanner;

namespace DentalScannerExample
{
    /// <summary>
    /// Does the host's part: keeps the user's polygon selections, then loads the scanner plug-in named
    /// on the command line.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var selections = new PolygonSelectionInformation();
            // A selection with three clicks is still one entry, so this group prints as 1
            // selection.
            selections.AddPolygonSelection(new PolygonSelection(new List<PolygonSelectionClick> { new PolygonSelectionClick(), new PolygonSelectionClick(), new PolygonSelectionClick() }));
            // Passing a list adds one group holding both selections, which prints as 2
            // selection(s).
            selections.AddPolygonSelection(new List<PolygonSelection> { new PolygonSelection(), new PolygonSelection() });
            // Undo followed by Redo returns to both groups applied, so two groups are printed.
            selections.Undo();
            selections.Redo();

            var groups = selections.GetPolygonSelectionGroups();
            Console.WriteLine("Applied selection groups: " + groups.Count);
            for (int i = 0; i < groups.Count; i++)
            {
                Console.WriteLine("  group " + (i + 1) + ": " + groups[i].Selections.Count + " selection(s)");
            }
            // IndexOf gives -1 when the current group isn't in the list, which prints 0.
            Console.WriteLine("Current group: " + (groups.IndexOf(selections.GetCurrent()) + 1));

            var name = args.Length > 0 ? args[0] : "Demo";
            try
            {
                var scanner = DentalScannerBase.CreateDentalScannerInstance(name);
                Console.WriteLine("Scanner: " + scanner);
                return 0;
            }
            catch (Exception e)
            {
                // Any failure, including the refusal the tests expect outside the licensed host,
                // is reported and ends with exit code 1.
                Console.WriteLine("Scanner " + name + " not loaded: " + e.GetType().Name + ": " + e.Message);
                return 1;
            }
        }
    }
}
