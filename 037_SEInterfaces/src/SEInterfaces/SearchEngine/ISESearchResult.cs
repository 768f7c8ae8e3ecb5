/*
 * One search hit, exposing its ISEObject, its Guid, an optional object type and field values read
 * by name through the indexer.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Com.EltaNex.Common.VirtualSpaceService;

namespace SEInterfaces.SearchEngine
{
    public interface ISESearchResult
    {
        ISEObject SEObject { get; }
        Guid ID { get; }
        int? ObjectType { get; }

        IEnumerable<string> FieldsName { get; }
        string this[string fieldName] { get; }
    }
}
