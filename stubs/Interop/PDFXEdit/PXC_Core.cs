// Stand-in for the PDF-XChange Editor SDK core types that Interop.PDFXEdit (005) names but does
// not declare. The SDK is a native COM library that is not available here; these are plain
// declarations with only the members the project uses, so that the interop assembly builds.
namespace PDFXEdit
{
    /// <summary>Stand-in for the SDK's base action interface.</summary>
    public interface IPXC_Action
    {
        uint Type { get; }
        bool IsValid { get; }
        IPXS_PDFVariant PDFObject { get; }
        bool IsEqual(IPXC_Action pAct);
    }

    /// <summary>Stand-in for the SDK's embedded or external file specification.</summary>
    public interface IPXC_FileSpec { }

    /// <summary>Stand-in for the SDK's embedded go-to target path.</summary>
    public interface IPXC_GoToETargetPath { }

    /// <summary>Stand-in for the SDK's destination structure.</summary>
    public struct PXC_Destination { }
}
