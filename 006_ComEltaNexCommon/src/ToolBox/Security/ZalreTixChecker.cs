using System;
using System.Net;

namespace Com.EltaNex.Common.ToolBox.Security
{
    /// <summary>
    /// Asks the vendor's server whether this installation may go on (only ServerBlockChecker's
    /// unused FinalServerCheckMethod calls it). The reply is a line of text: empty or "OK" lets it
    /// go on, "BLOCK message" blocks it (ZalreTixBlockException, shown), any other reply is an
    /// error of the check (ZalreTixCheckException, traced).
    /// </summary>
    public class ZalreTixChecker
    {
        public void Check(String url, String tag, String peerId, String version, String month)
        {
            String query = String.Format("{0}?tag={1}&id={2}&version={3}&month={4}", url, Uri.EscapeDataString(tag),
                Uri.EscapeDataString(peerId), Uri.EscapeDataString(version), Uri.EscapeDataString(month));
            String answer;
            using (WebClient wc = new WebClient()) answer = wc.DownloadString(query).Trim();
            if (answer.Length == 0 || answer == "OK") return;
            if (answer.StartsWith("BLOCK")) throw new ZalreTixBlockException(answer.Substring(5).Trim());
            throw new ZalreTixCheckException(answer, false);
        }
    }
}
