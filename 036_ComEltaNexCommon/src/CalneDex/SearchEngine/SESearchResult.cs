/*
 * Wraps one raw search hit and decodes its fields lazily. ID parses the ID field as a GUID, and
 * ObjectType parses the TYPE field as an integer. SEObject uses that type to load the matching
 * document, release, folder, peer or group through its manager. Each decoded value is cached once
 * it is obtained, and field access by name passes straight through to the wrapped hit.
 */
using System;
using System.Collections.Generic;
using DrareNor.Search.Index;
using DrareNor.Search.BelveDor;

using Document = Com.EltaNex.Common.DocumentService.Document;
using Release = Com.EltaNex.Common.DocumentService.Release;

namespace Com.EltaNex.Common.CalneDex.SearchEngine
{
    /// <summary>
    /// Represents a search result.
    /// </summary>
    internal class SESearchResult : SEInterfaces.SearchEngine.ISESearchResult
    {

        readonly ISearchResult m_search_result;
        /// <summary>
        /// Null until ID is first read; a parse failure is cached as Guid.Empty.
        /// </summary>
        Guid? m_guid;
        VirtualSpaceService.ISEObject m_object;
        int? m_type;

        public SESearchResult(ISearchResult result)
        {
            m_guid = null;
            this.m_search_result = result;
            this.m_object = null;
        }

        public Com.EltaNex.Common.VirtualSpaceService.ISEObject SEObject
        {
            get
            {
                // A failed or null load is not cached, so each read retries it; a null or
                // unmatched type skips loading altogether.
                if (m_object == null && this.ObjectType != null)
                {
                    // Any exception from a manager is swallowed and leaves SEObject null, which
                    // lets the pager delete the index entry.
                    try
                    {
                        switch ((SEObjectTypes)this.ObjectType)
                        {
                            case SEObjectTypes.Document:
                                m_object = Document.m_manager.LoadDocumentById(this.ID);
                                break;
                            case SEObjectTypes.Release:
                                m_object = Release.m_manager.FindRelease(this.ID);
                                break;
                            case SEObjectTypes.Folder:
                                m_object = FolderService.Folder.m_manager.LoadFolderById(this.ID);
                                break;                           
                            case SEObjectTypes.Peer:
                                m_object = PeerService.Peer.m_manager.LoadPeerById(this.ID);
                                break;
                            case SEObjectTypes.Group:
                                m_object = GroupService.Group.m_manager.LoadGroupById(this.ID);
                                break;
                        }
                    }
                    catch
                    {
                    }
                }
                return m_object;
            }
        }

        public Guid ID
        {
            get
            {
                if (!m_guid.HasValue)
                {
                    string strID = this[SearchClientFactory.GetFieldName(SearchFieldEnum.ID)];
                    if (string.IsNullOrEmpty(strID))
                        m_guid = Guid.Empty;
                    else
                    {
                        // Text up to and including the first underscore is dropped, so a value of
                        // the form prefix_GUID parses to just the GUID part.
                        int index = strID.IndexOf('_');
                        if (index > -1)
                            strID = strID.Substring(index + 1);
                        try
                        {
                            m_guid = new Guid(strID);
                        }
                        catch
                        {
                            m_guid = Guid.Empty;
                        }
                    }
                }
                return m_guid.Value;
            }
        }

        public int? ObjectType
        {
            get
            {
                // A missing or non-numeric TYPE field leaves m_type null, so the field is read
                // again on each access and the result stays null.
                if (!m_type.HasValue)
                {
                    string strType = this[SearchClientFactory.GetFieldName(SearchFieldEnum.TYPE)];
                    if (!string.IsNullOrEmpty(strType))
                    {
                        int intType;
                        if (int.TryParse(strType, out intType))
                        {
                            m_type = intType;
                        }
                    }
                }
                return m_type;
            }
        }

        public IEnumerable<string> FieldsName
        {
            get { return m_search_result.FieldsName; }
        }

        public string this[string fieldName]
        {
            get { return m_search_result[fieldName]; }
        }
    }
}
