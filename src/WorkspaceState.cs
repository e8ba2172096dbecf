using System.Collections.Generic;

namespace HoureiDeck
{
    /// <summary>
    /// One saved view: the layout, and each pane's URL and scroll position in pane order.
    /// </summary>
    public class WorkspaceState
    {
        public string SavedAt { get; set; } = "";
        public int PaneCount { get; set; }
        public List<string> Urls { get; set; } = new List<string>();
        /// <summary>
        /// A file may leave this out; the panes then open at the top.
        /// </summary>
        public List<int>? ScrollPositions { get; set; }
    }
}
