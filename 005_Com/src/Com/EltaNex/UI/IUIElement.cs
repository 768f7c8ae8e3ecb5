/*
 * Declares a displayable element with a node type, a settable ISEObject, two text values, an image
 * and its index, a parent element and a selection list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Collections;
using Com.EltaNex.Common.VirtualSpaceService;

namespace Com.EltaNex.UI
{
    public interface IUIElement
    {
        NodeType Type { get; }
        ISEObject Object { get; set; }
        String Text { get; }
        String Text2 { get; }
        Image Image { get; }
        int ImageIndex { get; }
        IUIElement ParentElement { get; }
        IList Selection { get; }
    }
}
