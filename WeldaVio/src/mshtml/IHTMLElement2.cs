/*
 * Declares a late-bound view of an MSHTML element interface. The runtime wraps a COM object that
 * supports it and sends each call through IDispatch::Invoke using the member's DispId, not its C#
 * name or its position. The methods cover mouse capture, scrolling, layout rectangles, dynamic
 * expressions, focus, filters, event attachment, attribute copying, adjacent insertion and
 * behaviors. The properties expose sizes, scroll offsets, styles and event-handler slots. Strings
 * cross as BSTRs and flags as VARIANT_BOOL, so each MarshalAs attribute must stay on its member.
 */
namespace WeldaVio.mshtml
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    /// <summary>
    /// Because of ComImport this interface never creates an object. A reference obtained from the
    /// document is cast to it, and the cast throws InvalidCastException when the object does not
    /// answer QueryInterface for this Guid.
    /// </summary>
    [ComImport, Guid("3050F434-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLElement2
    {
        /// <summary>
        /// Pair this call with releaseCapture. The bool goes out as VARIANT_BOOL, so true arrives
        /// as -1 and false as 0.
        /// </summary>
        [DispId(-2147417072)]
        void setCapture([MarshalAs(UnmanagedType.VariantBool)] bool containerCapture);
        [DispId(-2147417071)]
        void releaseCapture();
        /// <summary>
        /// x and y are passed by value as ints, and the BSTR result is converted to a .NET string.
        /// </summary>
        [DispId(-2147417070)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string componentFromPoint(int x, int y);
        /// <summary>
        /// component is typed object, so it is marshaled as a VARIANT and can carry a string or
        /// another scalar.
        /// </summary>
        [DispId(-2147417069)]
        void doScroll(object component);
        /// <summary>
        /// This and getBoundingClientRect return interfaces declared in this namespace, so their
        /// results can be used without a further cast.
        /// </summary>
        [DispId(-2147417068)]
        IHTMLRectCollection getClientRects();
        [DispId(-2147417067)]
        IHTMLRect getBoundingClientRect();
        /// <summary>
        /// setExpression, getExpression and removeExpression all take propname as the key. The name
        /// used here is the one to pass later to read the expression back or remove it.
        /// </summary>
        [DispId(-2147417608)]
        void setExpression([MarshalAs(UnmanagedType.BStr)] string propname, [MarshalAs(UnmanagedType.BStr)] string expression, [MarshalAs(UnmanagedType.BStr)] string language);
        [DispId(-2147417607)]
        object getExpression([MarshalAs(UnmanagedType.BStr)] string propname);
        [DispId(-2147417606)]
        [return: MarshalAs(UnmanagedType.VariantBool)]
        bool removeExpression([MarshalAs(UnmanagedType.BStr)] string propname);
        [DispId(-2147416112)]
        void focus();
        [DispId(-2147416110)]
        void blur();
        /// <summary>
        /// addFilter and removeFilter take the object as a raw IUnknown, so any COM object can be
        /// passed without an IDispatch.
        /// </summary>
        [DispId(-2147416095)]
        void addFilter([MarshalAs(UnmanagedType.IUnknown)] object pUnk);
        [DispId(-2147416094)]
        void removeFilter([MarshalAs(UnmanagedType.IUnknown)] object pUnk);
        /// <summary>
        /// The handler goes out as IDispatch. detachEvent needs the same object reference to remove
        /// it, so keep the instance passed here.
        /// </summary>
        [DispId(-2147417605)]
        [return: MarshalAs(UnmanagedType.VariantBool)]
        bool attachEvent([MarshalAs(UnmanagedType.BStr)] string eventName, [MarshalAs(UnmanagedType.IDispatch)] object pdisp);
        [DispId(-2147417604)]
        void detachEvent([MarshalAs(UnmanagedType.BStr)] string eventName, [MarshalAs(UnmanagedType.IDispatch)] object pdisp);
        /// <summary>
        /// The result is a bare IDispatch and must be cast by the caller to the interface it needs.
        /// </summary>
        [DispId(-2147417056)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object createControlRange();
        [DispId(-2147417050)]
        void clearAttributes();
        [DispId(-2147417049)]
        void mergeAttributes(IHTMLElement mergeThis);
        /// <summary>
        /// where is sent as a BSTR keyword, and the element travels as the IHTMLElement interface
        /// in both directions.
        /// </summary>
        [DispId(-2147417043)]
        IHTMLElement insertAdjacentElement([MarshalAs(UnmanagedType.BStr)] string where, IHTMLElement insertedElement);
        [DispId(-2147417047)]
        IHTMLElement applyElement(IHTMLElement apply, [MarshalAs(UnmanagedType.BStr)] string where);
        [DispId(-2147417042)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getAdjacentText([MarshalAs(UnmanagedType.BStr)] string where);
        [DispId(-2147417041)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string replaceAdjacentText([MarshalAs(UnmanagedType.BStr)] string where, [MarshalAs(UnmanagedType.BStr)] string newText);
        /// <summary>
        /// addBehavior returns an int cookie, and removeBehavior takes only that cookie, so it must
        /// be stored. pvarFactory is [In] ref: it goes out as a VARIANT pointer but nothing is
        /// written back, and C# still requires a variable for it.
        /// </summary>
        [DispId(-2147417032)]
        int addBehavior([MarshalAs(UnmanagedType.BStr)] string bstrUrl, [In] ref object pvarFactory);
        [DispId(-2147417031)]
        [return: MarshalAs(UnmanagedType.VariantBool)]
        bool removeBehavior(int cookie);
        /// <summary>
        /// The returned collection supports foreach through its DISPID_NEWENUM member.
        /// </summary>
        [DispId(-2147417027)]
        IHTMLElementCollection getElementsByTagName([MarshalAs(UnmanagedType.BStr)] string v);

        /// <summary>
        /// The DispId appears on the property and again on each accessor, and all copies must hold
        /// the same number.
        /// </summary>
        [DispId(-2147416107)]
        string accessKey { [DispId(-2147416107)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(-2147416107)] set; }
        [DispId(-2147417030)]
        object behaviorUrns { [DispId(-2147417030)][return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(-2147417040)]
        bool canHaveChildren { [DispId(-2147417040)][return: MarshalAs(UnmanagedType.VariantBool)] get; }
        /// <summary>
        /// clientHeight, clientLeft, clientTop and clientWidth have no setter, so assigning to them
        /// does not compile.
        /// </summary>
        [DispId(-2147416093)]
        int clientHeight { [DispId(-2147416093)] get; }
        [DispId(-2147416090)]
        int clientLeft { [DispId(-2147416090)] get; }
        [DispId(-2147416091)]
        int clientTop { [DispId(-2147416091)] get; }
        [DispId(-2147416092)]
        int clientWidth { [DispId(-2147416092)] get; }
        [DispId(-2147417105)]
        IHTMLCurrentStyle currentStyle { [DispId(-2147417105)] get; }
        /// <summary>
        /// dir uses the same DispId as IHTMLFormElement.dir.
        /// </summary>
        [DispId(-2147412995)]
        string dir { [DispId(-2147412995)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(-2147412995)] set; } 
        /// <summary>
        /// The on* slots are typed object and are exchanged as VARIANTs, so a value can be stored
        /// without any change to marshaling.
        /// </summary>
        [DispId(-2147412053)]
        object onbeforecopy { [DispId(-2147412053)] get; [DispId(-2147412053)] set; }
        [DispId(-2147412054)]
        object onbeforecut { [DispId(-2147412054)] get; [DispId(-2147412054)] set; }
        [DispId(-2147412043)]
        object onbeforeeditfocus { [DispId(-2147412043)] get; [DispId(-2147412043)] set; }
        [DispId(-2147412052)]
        object onbeforepaste { [DispId(-2147412052)] get; [DispId(-2147412052)] set; }
        [DispId(-2147412097)]
        object onblur { [DispId(-2147412097)] get; [DispId(-2147412097)] set; }
        [DispId(-2147412048)]
        object oncellchange { [DispId(-2147412048)] get; [DispId(-2147412048)] set; }
        [DispId(-2147412047)]
        object oncontextmenu { [DispId(-2147412047)] get; [DispId(-2147412047)] set; }
        [DispId(-2147412056)]
        object oncopy { [DispId(-2147412056)] get; [DispId(-2147412056)] set; }
        [DispId(-2147412057)]
        object oncut { [DispId(-2147412057)] get; [DispId(-2147412057)] set; }
        [DispId(-2147412063)]
        object ondrag { [DispId(-2147412063)] get; [DispId(-2147412063)] set; }
        [DispId(-2147412062)]
        object ondragend { [DispId(-2147412062)] get; [DispId(-2147412062)] set; }
        [DispId(-2147412061)]
        object ondragenter { [DispId(-2147412061)] get; [DispId(-2147412061)] set; }
        [DispId(-2147412059)]
        object ondragleave { [DispId(-2147412059)] get; [DispId(-2147412059)] set; }
        [DispId(-2147412060)]
        object ondragover { [DispId(-2147412060)] get; [DispId(-2147412060)] set; }
        [DispId(-2147412058)]
        object ondrop { [DispId(-2147412058)] get; [DispId(-2147412058)] set; }
        [DispId(-2147412098)]
        object onfocus { [DispId(-2147412098)] get; [DispId(-2147412098)] set; }
        [DispId(-2147412066)]
        object onlosecapture { [DispId(-2147412066)] get; [DispId(-2147412066)] set; }
        [DispId(-2147412055)]
        object onpaste { [DispId(-2147412055)] get; [DispId(-2147412055)] set; }
        [DispId(-2147412065)]
        object onpropertychange { [DispId(-2147412065)] get; [DispId(-2147412065)] set; }
        [DispId(-2147412087)]
        object onreadystatechange { [DispId(-2147412087)] get; [DispId(-2147412087)] set; }      
        [DispId(-2147412076)]
        object onresize { [DispId(-2147412076)] get; [DispId(-2147412076)] set; }         
        [DispId(-2147412050)]
        object onrowsdelete { [DispId(-2147412050)] get; [DispId(-2147412050)] set; }
        [DispId(-2147412049)]
        object onrowsinserted { [DispId(-2147412049)] get; [DispId(-2147412049)] set; }
        [DispId(-2147412081)]
        object onscroll { [DispId(-2147412081)] get; [DispId(-2147412081)] set; }
        /// <summary>
        /// readyState is a VARIANT here and readyStateValue is an int. IHTMLImgElement declares
        /// readyState with this same DispId as a BSTR.
        /// </summary>
        [DispId(-2147412996)]
        object readyState { [DispId(-2147412996)] get; }
        [DispId(-2147417028)]
        int readyStateValue { [DispId(-2147417028)] get; }
        /// <summary>
        /// runtimeStyle returns IHTMLStyle, which is a different type from the IHTMLCurrentStyle
        /// returned by currentStyle.
        /// </summary>
        [DispId(-2147417048)]
        IHTMLStyle runtimeStyle { [DispId(-2147417048)] get; }
        [DispId(-2147417073)]
        string scopeName { [DispId(-2147417073)][return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(-2147417055)]
        int scrollHeight { [DispId(-2147417055)] get; }
        /// <summary>
        /// scrollLeft and scrollTop can be set, while scrollHeight and scrollWidth are read-only.
        /// </summary>
        [DispId(-2147417052)]
        int scrollLeft { [DispId(-2147417052)] get; [DispId(-2147417052)] set; }
        [DispId(-2147417053)]
        int scrollTop { [DispId(-2147417053)] get; [DispId(-2147417053)] set; }
        [DispId(-2147417054)]
        int scrollWidth { [DispId(-2147417054)] get; }
        /// <summary>
        /// tabIndex is a 16-bit short, so casting a larger int wraps in unchecked code. For
        /// example, (short)40000 gives -25536.
        /// </summary>
        [DispId(-2147418097)]
        short tabIndex { [DispId(-2147418097)] get; [DispId(-2147418097)] set; }
        [DispId(-2147417029)]
        string tagUrn { [DispId(-2147417029)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(-2147417029)] set; } 
    }
}
