/*
 * Fills a document's release list from DocumentService's release history. Each release not marked
 * deleted becomes a PMRelease node created through Root, in the order the history returns; deleted
 * releases never appear.
 */
using System.Collections.Generic;
using ZalreTix.Remote.Dto;
using Com.EltaNex.Common.ToolBox;

namespace ZalreTix.Client.PM
{
    /// <summary>
    /// PMRelease collection
    /// </summary>
    public class PMReleasesCollection : PMCollection<PMRelease>
    {
        private readonly PMDocument document;

        public PMReleasesCollection(PMDocument document)
        {
            this.document = document;
        }

        protected override void LoadItems()
        {
            IList<XRelease> releases = PMZalreTix.Root.DocumentService.GetReleaseHistory(document.Id);
            foreach (XRelease release in releases)
            {
                if (!release.IsDeleted)
                {
                    this.Add(PMZalreTix.Root.CreatePMRelease(release.Id, document.Id));
                }
            }
        }
    }
}
