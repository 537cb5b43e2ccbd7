/*
 * Joins a UI object's event chain through PushImpl and forwards presses and releases to the parent
 * control. Codes 513 and 514 carry a point packed into Param2, which is unpacked and sent to
 * MouseXYDown or MouseXYUp. Codes 6457 and 6458 detach the target. Dispose pops it and releases
 * the COM object once, and the finalizer calls Dispose as a fallback.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using PDFXEdit;

namespace WeldaVio.PDFReader.PDFXC
{
  public class CustomEventTarget : IUIX_ObjImpl, IDisposable
  {
    private AxPXVUserControl Parent;
    private bool             Disposed_;

    public CustomEventTarget(IUIX_Obj obj, AxPXVUserControl parentForm)
    {
      Obj = obj;
      // A null object leaves nothing registered, and Dispose then skips the pop.
      Obj?.PushImpl(this, false);

      Parent = parentForm;
    }

    ~CustomEventTarget()
    {
      Dispose();
    }

    public void Dispose()
    {
      // The parent is cleared on every call, including repeat ones.
      Parent = null;

      if (Disposed_)
      {
        return;
      }

      Disposed_ = true;

      if (Obj == null)
      {
        return;
      }

      Obj.PopImpl(this);
      Marshal.ReleaseComObject(Obj);
      Obj = null;
    }

    public IUIX_Obj Obj { get; private set; }

    /// <summary>
    /// For example, 0x00C80064 gives LoWord 100 and HiWord 200. Both are signed, so 0xFFFF becomes
    /// -1.
    /// </summary>
    private static short HiWord(uint dword)
    {
      return (short)(dword >> 16);
    }
    private static short LoWord(uint dword)
    {
      return (short)dword;
    }
    public void OnEvent(IUIX_Obj pSender, IUIX_Event pEvent)
    {
      // Handled is set to false so that other handlers in the chain still process the event.
      pEvent.Handled = false;
       switch (pEvent.Code)
      {
        case 513:
          tagPOINT point = new tagPOINT();
          point.x = LoWord(pEvent.Param2);
          point.y = HiWord(pEvent.Param2);

          Parent.MouseXYDown(point);
          break;

        case 514:
          tagPOINT point2 = new tagPOINT();

          point2.x = LoWord(pEvent.Param2);
          point2.y = HiWord(pEvent.Param2);

          Parent.MouseXYUp(point2);
          break;

        // 6457 falls through to 6458. After Dispose, Parent is null.
        case 6457:

        case 6458:
          Dispose();
          break;

        case 512:
          break;
      }
    }

    public void OnPostEvent(IUIX_Obj pSender, IUIX_Event pEvent)
    {
    }

    public void OnPreEvent(IUIX_Obj pSender, IUIX_Event pEvent)
    {
    }
  }
}
