/*
 * Runs a server-side OCR job for the loaded PDF on a background task. The worker copies the
 * document to a temp file, uploads it, polls the job status, then downloads the result to the
 * caller's path. The temp file is deleted and the server job removed however the run ends. Stages
 * are reported through ProgressChanged as a 0–100 figure. CancelOcr may be called from another
 * thread: it sets the status to Cancelled and wakes the poll wait, and the loop checks that status
 * after each remote call. A flag rejects a second run while one is active.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WeldaVio.Helpers;
using WeldaVio.PDFReader.Helpers;
using WeldaVio.PDFReader.PDFXC;
using WeldaVio.PDFReader.Resources;

namespace WeldaVio.PDFReader.OCR
{
  internal class OcrWorker
  {
    private readonly AutoResetEvent _resetEvent = new AutoResetEvent(false);
    private readonly WeldaVioService _service;

    public readonly PdfDocumentInformation DocumentInformation;
    private bool _ocrRunning = false;
    private string _ocrFileId;


    public OcrStatus OcrStatus { get; private set; }

    public OcrWorker(WeldaVioService service, PdfDocumentInformation documentInformation)
    {
      _service = service;
      DocumentInformation = documentInformation;
    }
    public  async Task RunOcr(string filePath, string language, HashSet<int> pages)
    {
      // Page numbers are 1-based, so for a 10-page document both 0 and 11 are rejected.
      if (pages.Any(p => p < 1 || p > DocumentInformation.CoreDocument.Pages.Count))
      {
        throw new ArgumentOutOfRangeException("Pages can not contain page numbers outside document page range.");
      }

      // The flag is cleared only in the finally block below.
      if (_ocrRunning)
      {
        throw  new Exception("OCR already running.");
      }

      _ocrRunning = true;

      await Task.Factory.StartNew(() =>
      {
        // GetTempFileName creates an empty file, which the copy overwrites. The upload then reads
        // this copy rather than the document's own file.
        string tempPath = Path.GetTempFileName();
        
        try
        {
          File.Copy(DocumentInformation.FilePath, tempPath, true);

          OcrStatus = OcrStatus.Uploading;
          OnProgressChanged(CreateProgressChangedEventArgs(OcrStatus));

          // Password-protected documents use the overload that also sends the password.
          _ocrFileId = DocumentInformation.HasPassword
            ? _service.ApiRequests.StartOcrPdf(tempPath, DocumentInformation.Password, language, pages.ToList())
            : _service.ApiRequests.StartOcrPdf(tempPath, language, pages.ToList());

          // If a cancel arrived during the upload, returning here still lets the finally block
          // remove the job, because its id is already set.
          if (OcrStatus == OcrStatus.Cancelled)
          {
            return;
          }

          while (true)
          {
            string ocrStatus = _service.ApiRequests.GetOcrPdfStatus(_ocrFileId);
            // A cancel that came in while the status was asked for is kept.
            if (OcrStatus == OcrStatus.Cancelled)
            {
              return;
            }

            // Queued or started jobs report 0 within the recognizing span, which is 10 overall.
            if (ocrStatus == "QUEUED" || ocrStatus == "STARTED")
            {
              OcrStatus = OcrStatus.Recognizing;
              OnProgressChanged(CreateProgressChangedEventArgs(OcrStatus, 0));
            }
            else if (System.Text.RegularExpressions.Regex.IsMatch(ocrStatus, @"^OCR_\d+"))
            {
              // For example, "OCR_45" parses to 45, giving 10 + 0.45 × 80 = 46 overall. A suffix
              // that does not parse, such as "OCR_12a", falls back to 0.
              int progress;

              if (!int.TryParse(ocrStatus.Replace("OCR_", ""), out progress))
              {
                progress = 0;
              }

              OcrStatus = OcrStatus.Recognizing;
              OnProgressChanged(CreateProgressChangedEventArgs(OcrStatus, progress));
            }
            else if (ocrStatus == "DONE")
            {
              // DONE reports 90 overall and leaves the loop for the download.
              OcrStatus = OcrStatus.Recognizing;
              OnProgressChanged(CreateProgressChangedEventArgs(OcrStatus, 100));

              break;
            }
            else if (ocrStatus == "ABORTED")
            {
              // The server-side abort is handled like a local cancel: the check after the wait
              // returns.
              OcrStatus = OcrStatus.Cancelled;
              OnProgressChanged(CreateProgressChangedEventArgs(OcrStatus));
            }
            else
            {
              // Any other status ends the run. The catch logs it, sets Error and rethrows it to
              // the awaiting caller.
              throw new Exception(ocrStatus);
            }

            // This waits up to 5 seconds between polls. A Set from CancelOcr ends the wait early,
            // and a Set made before the wait leaves the event signalled, so the next wait returns
            // at once.
            _resetEvent.WaitOne(5000);

            if (OcrStatus == OcrStatus.Cancelled)
            { 
              return;
            }
          }

          if (OcrStatus == OcrStatus.Cancelled)
          {
            return;
          }

          OcrStatus = OcrStatus.Downloading;
          OnProgressChanged(CreateProgressChangedEventArgs(OcrStatus));

          // This writes the recognized PDF to the caller's filePath.
          _service.ApiRequests.GetOcrPdf(_ocrFileId, filePath);

          OcrStatus = OcrStatus.Done;
          OnProgressChanged(CreateProgressChangedEventArgs(OcrStatus));
        }
        catch (Exception e)
        {
          Logger.LogException(e,e.Message);

          OcrStatus = OcrStatus.Error;
          throw;
        }
        finally
        {
          // The finally block also runs on every early return, so cancelled runs clean up too.
          if (File.Exists(tempPath))
          {
            File.Delete(tempPath);
          }

          if (!string.IsNullOrEmpty(_ocrFileId))
          {
            // The server is asked to drop the job whenever an id was obtained, after success,
            // cancel or error.
            _service.ApiRequests.RemoveOcrPdf(_ocrFileId);
          }

          _ocrFileId = null;
          _ocrRunning = false;
        }
      });
    }

    /// <summary>
    /// Sets Cancelled and raises it at once, wakes the poll wait, then asks the server to cancel.
    /// Failures are logged, not thrown.
    /// </summary>
    public void CancelOcr()
    {
      try
      {
        OcrStatus= OcrStatus.Cancelled;
        OnProgressChanged(CreateProgressChangedEventArgs(OcrStatus));

        _resetEvent.Set();

        try
        {
          _service.ApiRequests.CancelOcrPdf(_ocrFileId);
        }
        catch (Exception e)
        {
          Logger.LogException(e,e.Message);
        }
      }
      catch (Exception e)
      {
        Logger.LogException(e,e.Message);
      }
    }
    /// <summary>
    /// Maps a stage to overall progress: Queued 10, Recognizing 10–90 scaled by the server
    /// percentage, Downloading 90, Done 100. Any other status gives 0.
    /// </summary>
    private OcrProgressChangedEventArgs CreateProgressChangedEventArgs(OcrStatus ocrStatus, int ocrProgress = -1)
    {
      var queuedProgress = 10.0;
      var recognizingProgressTo = 90.0;

      double progress = 0.0;

      switch (ocrStatus)
      {
        case OcrStatus.Queued:
          progress = queuedProgress;
          break;

        case OcrStatus.Recognizing:
          progress = queuedProgress + (ocrProgress / 100.0) * (recognizingProgressTo - queuedProgress);
          break;

        case OcrStatus.Downloading:
          progress = recognizingProgressTo;
          break;

        case OcrStatus.Done:
          progress = 100;
          break;
      }

      return new OcrProgressChangedEventArgs(ocrStatus, progress);
    }

    public event EventHandler<OcrProgressChangedEventArgs> ProgressChanged;

    private void OnProgressChanged(OcrProgressChangedEventArgs e)
    {
      // Raised on the background task's thread for run updates, and on the caller's thread for
      // CancelOcr.
      ProgressChanged?.Invoke(this, e);
    }
  }
}
