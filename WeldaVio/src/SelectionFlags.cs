using System.Linq;

namespace WeldaVio
{
  /// <summary>
  /// Each value is a single distinct bit, so flags combine with OR. For example, TAKESELECTION |
  /// ADDSELECTION gives 10.
  /// </summary>
  public static class SelectionFlags
  {
    /// <summary>Takes the selection.</summary>
    public static uint SELFLAG_TAKESELECTION = 2;
    /// <summary>Extends the selection.</summary>
    public static uint SELFLAG_EXTENDSELECTION = 4;
    /// <summary>If the bit is set, the item will be added to the 
    /// existing selections. The current selection is index is set to 
    /// the passed item if no selection exists or the bit STF_KEEPCURFOCUS 
    /// is not set. The item's selection bit is turned on.</summary>
    public static uint SELFLAG_ADDSELECTION = 8;
    /// <summary>If the bit is set, the item will be removed 
    /// from the existing selections.</summary>
    public static uint SELFLAG_REMOVESELECTION = 0x10;
  }
}
