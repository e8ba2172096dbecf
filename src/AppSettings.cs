using System.Collections.Generic;

namespace HoureiDeck
{
    public class AppSettings
    {
        /// <summary>
        /// The URL that 法令読み込み opens; by default the e-Gov law search.
        /// </summary>
        public string DefaultLawUrl { get; set; } = "https://laws.e-gov.go.jp/";
        public double ZoomFactor { get; set; } = 1.0;
        /// <summary>
        /// Newest first; the form keeps at most 10.
        /// </summary>
        public List<WorkspaceState> RecentHistory { get; set; } = new List<WorkspaceState>();
    }
}
