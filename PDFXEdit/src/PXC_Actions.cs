/*
 * Declares twelve COM interfaces through which managed code reaches the native action objects of a
 * PDF library, one interface per action kind, each extending IPXC_Action and identified by its own
 * IID. Every interface is IUnknown-based, so the runtime builds its vtable purely from the order
 * of the declared members. That is why each interface re-states the four inherited members before
 * adding its own. A caller holds an action wrapper, casts it to the matching kind (which performs
 * QueryInterface with that kind's GUID), then reads Type, IsValid or PDFObject through the shared
 * leading slots and kind-specific properties through the slots after them. No state is kept on the
 * managed side: every accessor is an InternalCall that the runtime routes straight into the native
 * object.
 */
namespace PDFXEdit {
    
    
    /// <summary>
    /// Go-to action view. Casting a wrapper to this type queries the native object for the GUID
    /// below and throws InvalidCastException if it does not answer. Counting after the three
    /// IUnknown entries, the slots are Type, IsValid, PDFObject, IsEqual, get_Dest, set_Dest,
    /// DestName get and set, IsNamedDest, Target get and set, NewWindow get and set, then
    /// TargetPath. That makes TargetPath the fourteenth. Inserting, removing or reordering any
    /// member shifts every later slot, and calls then land on the wrong native function.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("6477DAFF-E612-49E5-BD4A-869AA53E5CD9")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FNonExtensible)]
    public interface IPXC_Action_Goto : IPXC_Action {
        
        /// <summary>
        /// Re-declared here although IPXC_Action has it, because an IUnknown-based interop
        /// interface takes no slots from its base interfaces. Without the four base members,
        /// get_Dest would move to the first slot and every call would be off by four. The
        /// ComAliasName records the type library's alias and does not change how the unsigned
        /// 32-bit value is marshaled.
        /// </summary>
        [System.Runtime.InteropServices.ComAliasNameAttribute("PDFXEdit.ULONG_T")]
        [System.Runtime.InteropServices.DispIdAttribute(1610678272)]
        uint Type {
            // The alias on the return value is metadata for type-library tools only; the getter
            // still yields a plain uint.
            [return: System.Runtime.InteropServices.ComAliasNameAttribute("PDFXEdit.ULONG_T")]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Without PreserveSig the native method is treated as returning an HRESULT, with this bool
        /// as its final out value. A failing HRESULT therefore surfaces as a COMException rather
        /// than as false. The bool crosses in the COM-interop default form, a VARIANT_BOOL.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678273)]
        bool IsValid {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// The native interface pointer comes back inside a runtime-callable wrapper, and a null
        /// pointer comes back as null. Check the result before walking the underlying PDF object.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678274)]
        IPXS_PDFVariant PDFObject {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// The parameter is typed as the base IPXC_Action, so a wrapper of any action kind can be
        /// passed. It goes in as an interface pointer, and the comparison itself runs in native
        /// code. As with IsValid, the bool is the method's last out value and a failure HRESULT
        /// throws.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool IsEqual([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] IPXC_Action pAct);
        
        /// <summary>
        /// Written as a get_/set_ method pair instead of a property because a C# property setter
        /// cannot take a ref parameter. SpecialName marks the pair as accessor-style. Their place
        /// between IsEqual and DestName fixes them at the fifth and sixth slots. The getter hands
        /// back the PXC_Destination struct by value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialNameAttribute()]
        PXC_Destination get_Dest();
        
        /// <summary>
        /// The struct is passed by reference, flagged In, so native code receives a pointer to the
        /// caller's struct as input. The caller must pass a variable, not a property result or
        /// other temporary.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialNameAttribute()]
        void set_Dest([System.Runtime.InteropServices.InAttribute()] ref PXC_Destination pDest);
        
        /// <summary>
        /// Calls through this interface go by vtable slot, and the DispIds only label members for
        /// type-library tools. In this block the ids step by two after a read-write property and by
        /// one after a read-only one: DestName 1610743810, IsNamedDest 1610743812, Target
        /// 1610743813, NewWindow 1610743815, TargetPath 1610743817. The getter's BSTR is copied
        /// into a managed string and then freed by the marshaler.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743810)]
        string DestName {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            // The setter builds a BSTR for the call and frees it afterwards. A null string is sent
            // as a null BSTR, and the native object decides what that means.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Read-only, so it takes a single slot. Giving it a setter would push Target, NewWindow
        /// and TargetPath down one slot each and break them.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743812)]
        bool IsNamedDest {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// The getter returns a wrapped file-specification object, or null when the native side
        /// returns no pointer.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743813)]
        IPXC_FileSpec Target {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            // The setter passes the value's interface pointer into native code, so the object
            // assigned has to be one the runtime can hand over as an IPXC_FileSpec interface
            // pointer.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            set;
        }
        
        /// <summary>
        /// A signed 32-bit integer, not a bool. Its getter and setter are the twelfth and
        /// thirteenth slots here, while Launch's NewWindow has a different slot and DispId. The two
        /// declarations are not interchangeable even though the names match.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743815)]
        int NewWindow {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Read-only and last in this vtable, so any further native member can only be mirrored by
        /// appending after it. A null native pointer yields a null wrapper.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743817)]
        IPXC_GoToETargetPath TargetPath {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
    }
    
    /// <summary>
    /// Go-to-3D-view action view with only the four re-stated base members. Casting mainly confirms
    /// the action kind through the IID. Listing InterfaceType before Guid, unlike the Goto
    /// declaration, has no effect, since attribute order plays no part in the layout.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.GuidAttribute("F32A5853-91C9-4311-8AD3-53C4B3DBEC79")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FNonExtensible)]
    public interface IPXC_Action_Goto3DView : IPXC_Action {
        
        /// <summary>
        /// Same four leading slots, in the same order and with the same DispIds, as every other
        /// interface in this file.
        /// </summary>
        [System.Runtime.InteropServices.ComAliasNameAttribute("PDFXEdit.ULONG_T")]
        [System.Runtime.InteropServices.DispIdAttribute(1610678272)]
        uint Type {
            [return: System.Runtime.InteropServices.ComAliasNameAttribute("PDFXEdit.ULONG_T")]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678273)]
        bool IsValid {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678274)]
        IPXS_PDFVariant PDFObject {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool IsEqual([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] IPXC_Action pAct);
    }
    
    /// <summary>
    /// Hide action view, again limited to the shared members. Once cast, anything specific to the
    /// action can only be reached here through PDFObject.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.GuidAttribute("6E16F13F-AB0F-402B-B12F-F0C93E5EA5FC")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FNonExtensible)]
    public interface IPXC_Action_Hide : IPXC_Action {
        
        [System.Runtime.InteropServices.ComAliasNameAttribute("PDFXEdit.ULONG_T")]
        [System.Runtime.InteropServices.DispIdAttribute(1610678272)]
        uint Type {
            [return: System.Runtime.InteropServices.ComAliasNameAttribute("PDFXEdit.ULONG_T")]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// IsValid is the second slot in all twelve interfaces, directly after Type. Keeping that
        /// position is what lets the same native function be reached whichever kind-specific type
        /// the wrapper was cast to.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678273)]
        bool IsValid {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678274)]
        IPXS_PDFVariant PDFObject {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool IsEqual([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] IPXC_Action pAct);
    }
    
    /// <summary>
    /// Import-form action view. Its member list matches Hide's and Goto3DView's exactly, so only
    /// the GUID tells them apart. A mistyped GUID would make casts fail on the right kind or
    /// succeed on the wrong one.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.GuidAttribute("A294BE96-0579-4104-B879-34398C589BCF")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FNonExtensible)]
    public interface IPXC_Action_ImportForm : IPXC_Action {
        
        [System.Runtime.InteropServices.ComAliasNameAttribute("PDFXEdit.ULONG_T")]
        [System.Runtime.InteropServices.DispIdAttribute(1610678272)]
        uint Type {
            [return: System.Runtime.InteropServices.ComAliasNameAttribute("PDFXEdit.ULONG_T")]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678273)]
        bool IsValid {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Returned as a full interface pointer, so the wrapper's lifetime follows COM reference
        /// counting on the managed side. Releasing it early through Marshal.ReleaseComObject would
        /// invalidate other managed references to the same wrapper.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678274)]
        IPXS_PDFVariant PDFObject {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// IsEqual is the fourth and last shared slot. Where an interface has kind-specific
        /// members, they start immediately after it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool IsEqual([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] IPXC_Action pAct);
    }
    
    /// <summary>
    /// JavaScript action view. Its vtable is the four shared slots followed by the getter and
    /// setter of Script, the fifth and sixth.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.GuidAttribute("0F4A5ABE-634C-40DC-BF2E-CF85A910E9E1")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FNonExtensible)]
    public interface IPXC_Action_JavaScript : IPXC_Action {

        [System.Runtime.InteropServices.ComAliasNameAttribute("PDFXEdit.ULONG_T")]
        [System.Runtime.InteropServices.DispIdAttribute(1610678272)]
        uint Type {
            [return: System.Runtime.InteropServices.ComAliasNameAttribute("PDFXEdit.ULONG_T")]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }

        [System.Runtime.InteropServices.DispIdAttribute(1610678273)]
        bool IsValid {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }

        [System.Runtime.InteropServices.DispIdAttribute(1610678274)]
        IPXS_PDFVariant PDFObject {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool IsEqual([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] IPXC_Action pAct);

        /// <summary>
        /// 1610743808 opens the kind-specific DispId range and is reused by RichMediaExecute's own
        /// Script, so these ids are unique only within one interface. The getter yields a copied
        /// managed string, and the setter sends the text as a BSTR freed after the call; no
        /// escaping or checking happens on this side.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743808)]
        string Script {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
    }
    
    /// <summary>
    /// Launch action view: six read-write properties after the shared block, adding twelve slots.
    /// Each property contributes its getter and then its setter, in the order written.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.GuidAttribute("7F2EB392-723A-4E6E-B6B2-52EABB6DC5BC")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FNonExtensible)]
    public interface IPXC_Action_Launch : IPXC_Action {

        [System.Runtime.InteropServices.ComAliasNameAttribute("PDFXEdit.ULONG_T")]
        [System.Runtime.InteropServices.DispIdAttribute(1610678272)]
        uint Type {
            [return: System.Runtime.InteropServices.ComAliasNameAttribute("PDFXEdit.ULONG_T")]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678273)]
        bool IsValid {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }

        [System.Runtime.InteropServices.DispIdAttribute(1610678274)]
        IPXS_PDFVariant PDFObject {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool IsEqual([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] IPXC_Action pAct);
        
        /// <summary>
        /// Because each Launch property has both accessors, the DispIds here climb by two:
        /// 1610743808, 1610743810, 1610743812, 1610743814, 1610743816, 1610743818. FileName's
        /// getter and setter are slots five and six.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743808)]
        string FileName {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Interface-typed, unlike FileName's string, so it carries a wrapped file-specification
        /// object that is null when the native side returns no pointer. Assigning one property here
        /// does not touch the other through this declaration; any link between them lives in native
        /// code.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743810)]
        IPXC_FileSpec FileSpec {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            set;
        }
        
        /// <summary>
        /// DefaultDir takes slots nine and ten; like the other strings here it crosses as a BSTR
        /// copied on get and freed after set.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743812)]
        string DefaultDir {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Operation and Parameters are sent exactly as given, with no trimming, quoting or
        /// checking on the managed side. Whatever text is set is what native code receives.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743814)]
        string Operation {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Parameters occupies slots thirteen and fourteen, just before NewWindow.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743816)]
        string Parameters {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Slots fifteen and sixteen with DispId 1610743818, against slots twelve and thirteen and
        /// 1610743815 for Goto's NewWindow. Code written against one of the two cannot reuse the
        /// other's slot positions.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743818)]
        int NewWindow {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
    }
    
    /// <summary>
    /// Movie action view: shared members only, laid out exactly as in Hide.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.GuidAttribute("1517C6DF-7E64-4355-8A52-2059FB6AC43B")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FNonExtensible)]
    public interface IPXC_Action_Movie : IPXC_Action {

        [System.Runtime.InteropServices.ComAliasNameAttribute("PDFXEdit.ULONG_T")]
        [System.Runtime.InteropServices.DispIdAttribute(1610678272)]
        uint Type {
            [return: System.Runtime.InteropServices.ComAliasNameAttribute("PDFXEdit.ULONG_T")]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678273)]
        bool IsValid {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }

        [System.Runtime.InteropServices.DispIdAttribute(1610678274)]
        IPXS_PDFVariant PDFObject {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// The only method of this interface that takes an argument; the other three members are
        /// getters.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool IsEqual([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] IPXC_Action pAct);
    }
    
    /// <summary>
    /// Named action view. One read-write string, CmdName, follows the shared block.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.GuidAttribute("96DD05DE-02B1-43FD-A24F-A53CE82F1D42")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FNonExtensible)]
    public interface IPXC_Action_Named : IPXC_Action {
        
        [System.Runtime.InteropServices.ComAliasNameAttribute("PDFXEdit.ULONG_T")]
        [System.Runtime.InteropServices.DispIdAttribute(1610678272)]
        uint Type {
            [return: System.Runtime.InteropServices.ComAliasNameAttribute("PDFXEdit.ULONG_T")]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678273)]
        bool IsValid {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678274)]
        IPXS_PDFVariant PDFObject {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool IsEqual([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] IPXC_Action pAct);

        /// <summary>
        /// Getter at slot five and setter at slot six, with DispId 1610743808 like the other
        /// single-property kinds. The command name is passed through untouched as a BSTR.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743808)]
        string CmdName {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
    }
    
    /// <summary>
    /// Rendition action view, limited to the four shared members.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.GuidAttribute("CD0A261B-D170-4D55-854D-EA62D5EB539C")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FNonExtensible)]
    public interface IPXC_Action_Rendition : IPXC_Action {

        [System.Runtime.InteropServices.ComAliasNameAttribute("PDFXEdit.ULONG_T")]
        [System.Runtime.InteropServices.DispIdAttribute(1610678272)]
        uint Type {
            [return: System.Runtime.InteropServices.ComAliasNameAttribute("PDFXEdit.ULONG_T")]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678273)]
        bool IsValid {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678274)]
        IPXS_PDFVariant PDFObject {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool IsEqual([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] IPXC_Action pAct);
    }
    
    /// <summary>
    /// Reset-form action view, limited to the four shared members; details of the action are
    /// reachable only through PDFObject here.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.GuidAttribute("F3EC0CB7-CD0E-4003-8CAD-CEE38DD1E362")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FNonExtensible)]
    public interface IPXC_Action_ResetForm : IPXC_Action {
        
        [System.Runtime.InteropServices.ComAliasNameAttribute("PDFXEdit.ULONG_T")]
        [System.Runtime.InteropServices.DispIdAttribute(1610678272)]
        uint Type {
            [return: System.Runtime.InteropServices.ComAliasNameAttribute("PDFXEdit.ULONG_T")]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678273)]
        bool IsValid {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678274)]
        IPXS_PDFVariant PDFObject {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool IsEqual([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] IPXC_Action pAct);
    }
    
    /// <summary>
    /// Rich-media-execute action view. It has the same shape as the JavaScript view, four shared
    /// slots then Script's getter and setter, but a different GUID. A wrapper cast to this type
    /// succeeds only if the native object answers this IID.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.GuidAttribute("6469F144-A1C6-4B1C-91A7-F04BC0F84CEA")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FNonExtensible)]
    public interface IPXC_Action_RichMediaExecute : IPXC_Action {
        
        [System.Runtime.InteropServices.ComAliasNameAttribute("PDFXEdit.ULONG_T")]
        [System.Runtime.InteropServices.DispIdAttribute(1610678272)]
        uint Type {
            [return: System.Runtime.InteropServices.ComAliasNameAttribute("PDFXEdit.ULONG_T")]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678273)]
        bool IsValid {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678274)]
        IPXS_PDFVariant PDFObject {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool IsEqual([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] IPXC_Action pAct);
        
        /// <summary>
        /// Same name and DispId as the JavaScript view's Script, yet a separate slot in a separate
        /// interface. A reference typed as IPXC_Action_JavaScript cannot be passed where this type
        /// is expected without a new cast.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743808)]
        string Script {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
    }
    
    /// <summary>
    /// Set-OCG-state action view, limited to the four shared members and laid out like the other
    /// base-only kinds.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.GuidAttribute("BB81DD31-5185-4960-A852-2B1FCA9FF469")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FNonExtensible)]
    public interface IPXC_Action_SetOCGState : IPXC_Action {

        [System.Runtime.InteropServices.ComAliasNameAttribute("PDFXEdit.ULONG_T")]
        [System.Runtime.InteropServices.DispIdAttribute(1610678272)]
        uint Type {
            [return: System.Runtime.InteropServices.ComAliasNameAttribute("PDFXEdit.ULONG_T")]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678273)]
        bool IsValid {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678274)]
        IPXS_PDFVariant PDFObject {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Last slot of this interface. Any member mirrored for this kind has to be appended after
        /// it so the shared slots keep their positions.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool IsEqual([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] IPXC_Action pAct);
    }
}
