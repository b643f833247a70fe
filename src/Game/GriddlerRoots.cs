/*
 * Static path constants for the card set list file and the skin root.
 */
using System;

namespace Game
{
    class GriddlerRoots
    {
        public GriddlerRoots()
        {
        }

        public static readonly String CardSetListXmlFileName = "Puzzles/cardsetlist.xml";
        public static readonly String CardSetRoot = "%skin%";
    }
}
