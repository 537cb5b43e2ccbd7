namespace PDFXEdit {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    ///Goto options flags.
    ///</summary>
    public enum PXV_GotoDestinationFlags {
        
        /// <summary>
        ///Ignore page zoom.
        ///</summary>
        GotoDestFlag_IgnoreZoomChange = 1,
    }
    
    /// <summary>
    ///Grid parameters structure.
    ///</summary>
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct PXV_GridParams {
        
        /// <summary>
        ///Size of this structure.
        ///</summary>
        [ComAliasNameAttribute("PDFXEdit.ULONG_T")]
        public uint nSize;
        
        /// <summary>
        ///Cell width.
        ///</summary>
        public float nCellWidth;
        
        /// <summary>
        ///Cell height.
        ///</summary>
        public float nCellHeight;
        
        /// <summary>
        ///Left offset.
        ///</summary>
        public float nLeftOffset;
        
        /// <summary>
        ///Top offset.
        ///</summary>
        public float nTopOffset;
        
        /// <summary>
        ///Cell division count.
        ///</summary>
        [ComAliasNameAttribute("PDFXEdit.ULONG_T")]
        public uint nCellDivs;
    }
}
