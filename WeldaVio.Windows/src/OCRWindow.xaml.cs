/*
 * Runs a three-step wizard window that turns a PDF or image into an OCR'd PDF, Word or text file:
 * choose and copy the input, choose format and save path, then run the job and offer to open the
 * result. Button handlers fill shared fields (input copy path, password, extension, export format,
 * language, output path), and StartOCR reads them to pick one of three pipelines. These are a
 * server-side PDF job polled for status, a page-by-page split with one request per page merged
 * into one text file, or a single request for everything else. Each pipeline does its network work
 * on a background task, writes to a temp file in the working folder, and then MoveOutputFile puts
 * it at the chosen path. _ocrRunning and _ocrCancelled coordinate cancellation with Reset, and
 * closing only hides the window so the same instance is reused.
 */
using WeldaVio.Core;
using WeldaVio.Exceptions;
using WeldaVio.Helpers;
using WeldaVio.GarveTec_API;
using WeldaVio.PDFReader;
using WeldaVio.Resources;
using WeldaVio.Xaml.Elements;
using WeldaVio.Xaml.Elements.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Path = System.IO.Path;

namespace WeldaVio.Windows
{
    /// <summary>
    /// Interaction logic for OCRWindow.xaml
    /// </summary>
    public partial class OCRWindow : Window
    {
        /// <summary>
        /// Supplies the data folder, API calls, quota info and culture; it is set once in the
        /// constructor.
        /// </summary>
        private WeldaVioService _service;

        // Directories
        private string _ocrDirectory;
        /// <summary>
        /// Working sub-folders under the OCR folder: this one receives the pages split out of a
        /// PDF, and the next one receives the per-page results and the temp output file. Both are
        /// emptied by Reset and when a new file is chosen.
        /// </summary>
        private string _singlePageFilesDirectory;
        private string _OCRedFilesDirectory;

        // Files and paths
        private string _selectedInputFilePath;
        /// <summary>
        /// Null means the chosen PDF needs no password; each OCR path and OpenDocument use their
        /// password-taking overload only when this is non-empty.
        /// </summary>
        private string _pdfPassword;
        private string _inputFileBaseName;
        private string _inputFileExtension;
        /// <summary>
        /// Path of the copy of the input inside the OCR folder; the OCR calls read this copy, not
        /// the user's original.
        /// </summary>
        private string _inputFilePath;
        private string _outputFileExtension;
        /// <summary>
        /// Destination chosen in the save dialog; FixOutputLocationLabelLength rewrites its
        /// extension whenever the format changes after a path is picked.
        /// </summary>
        private string _outputFilePath;
        /// <summary>
        /// Format name passed to the OCR service ("pdf", "word" or "text"), set together with
        /// _outputFileExtension by the format radio buttons.
        /// </summary>
        private string _exportFormat;
        /// <summary>
        /// Temp result path inside the OCRed folder; each pipeline writes here, and MoveOutputFile
        /// moves it to _outputFilePath.
        /// </summary>
        private string _tmpPath;
        /// <summary>
        /// Readable format name used in the save dialog's title and filter, e.g. "PDF document".
        /// </summary>
        private string _saveAs;
        /// <summary>
        /// Tag of the selected language item; only the language combobox handler sets it.
        /// </summary>
        private string _language;
        private Microsoft.Win32.OpenFileDialog _ofd;
        private Microsoft.Win32.SaveFileDialog _sfd;

        // Other
        private bool _ocrRunning;
        /// <summary>
        /// Set by CancelOCR and checked by the pipelines between steps; only Reset clears it.
        /// </summary>
        private bool _ocrCancelled;
        /// <summary>
        /// Id of the server-side PDF job, kept so CancelOCR can ask the server to cancel it.
        /// </summary>
        private string _ocrFileId;
        /// <summary>
        /// Lower-case extensions accepted for OCR; ChooseInputFile compares the lower-cased
        /// extension of the chosen file against these.
        /// </summary>
        private List<string> _supportedOCRInputs = new List<string>()
        {
            ".bmp", ".dcx", ".pcx", ".png", ".jp2", ".jpc", ".jpg", ".jpeg", ".jiff", ".pdf", ".tif", ".tiff", ".gif", ".djuv", ".djv", ".jb2"
        };

        /// <summary>
        /// The string fields start empty rather than null so that the Contains and equality checks
        /// elsewhere can run before the user has made any choice.
        /// </summary>
        public OCRWindow(WeldaVioService service)
        {
            _ocrDirectory = "";
            _singlePageFilesDirectory = "";
            _OCRedFilesDirectory = "";
            _selectedInputFilePath = "";
            _inputFileBaseName = "";
            _inputFileExtension = "";
            _inputFilePath = "";
            _outputFileExtension = "";
            _outputFilePath = "";
            _exportFormat = "";
            _tmpPath = "";
            _saveAs = "";
            
            // The UI culture is set before InitializeComponent, so localized text resolved while
            // the window is built uses the application's language.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(service.ApplicationCulture);
            InitializeComponent();
            _service = service;
        }

        #region Events

        // Window related events
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Allow the window to be dragged around.
            if (e.ChangedButton == MouseButton.Left)
            {
                // DragMove may only be called while the left button is down, which the
                // ChangedButton check ensures.
                DragMove();
            }
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue carries the new visibility as a boxed bool.
            if (Convert.ToBoolean(e.NewValue))
            {
                if (!_ocrRunning)
                {
                    // Showing the window again starts over at the first step, unless a run is
                    // still in progress; that way an active run's progress screen survives a hide
                    // and show.
                    Reset();
                }
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing is cancelled and the window is hidden instead, so the same instance can be
            // shown again; any running OCR is cancelled first.
            e.Cancel = true;
            CancelOCR();
            this.Hide();
        }

        // Title element events
        private void Minimize(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        // Content element events
        private void ChooseInputFile(object sender, RoutedEventArgs e)
        {
            try
            {
                // Create OpenFileDialog
                _ofd = new Microsoft.Win32.OpenFileDialog();

                // Set filter for file extension and default file extension
                _ofd.Filter = Translations.PDF_or_image + " | *.pdf; *.PDF; *.jpg; *.JPG; *.jpeg; *.JPEG; *.bmp; *.BMP; *.gif; *.GIF; *.png; *.PNG; *.tif; *.TIF; *.tiff; *.TIFF; *.dcx; *.DCX; *.pcx; *.PCX; *.jp2; *.JP2; *.jpc; *.JPC; *.djuv; *.DJUV; *.djv; *.DJV; *.jb2; *.JB2";
                _ofd.Title = Translations.Select_file;

                // Display OpenFileDialog by calling ShowDialog method
                var result = _ofd.ShowDialog();

                // If result is true, a file has been selected
                if (result == true)
                {
                    // Get the selected file
                    string fileName = _ofd.FileName;
                    // Lower-casing makes names such as "SCAN.PDF" compare equal against the
                    // lower-case list.
                    _inputFileExtension = Path.GetExtension(fileName).ToLower();

                    // Accepts the file when any listed extension contains the chosen one as a
                    // substring; for ".tif", both ".tif" and ".tiff" match, and one match is
                    // enough.
                    if (_supportedOCRInputs.Where(x => x.Contains(_inputFileExtension)).ToList().Any())
                    {
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            // Only PDFs reported as password protected go through the prompt; the
                            // else branch clears any password left from an earlier file.
                            if (_inputFileExtension.Contains("pdf") && PDFHelper.IsPasswordProtected(fileName))
                            {
                                // Null before the first attempt, false after a wrong password,
                                // true once the password is accepted; the loop repeats until it is
                                // true.
                                bool? dialogResult = null;

                                while (dialogResult == false || dialogResult == null)
                                {
                                    // A fresh dialog is built for each attempt.
                                    PasswordDialog passwordDialog = new PasswordDialog(fileName);
                                    passwordDialog.Owner = this;
                                    // Shows the error state only on retries: null gives !(true) =
                                    // false on the first prompt, and false gives true after a
                                    // wrong password.
                                    passwordDialog.HasError = !(dialogResult ?? true);
                                    result = passwordDialog.ShowDialog();

                                    if (result == true)
                                    {
                                        _pdfPassword = passwordDialog.Password;
                                        dialogResult = PDFHelper.IsPasswordCorrect(fileName, _pdfPassword);
                                    }
                                    else
                                    {
                                        // Cancelling the password dialog abandons this selection,
                                        // leaving the earlier file state and the Next button as
                                        // they were.
                                        return;
                                    }
                                }

                                // Reached only after IsPasswordCorrect returned true, with the
                                // accepted password kept in _pdfPassword.
                                SetSelectedFile(fileName);
                                NextButton.IsEnabled = true;
                            }
                            else
                            {
                                _pdfPassword = null;
                                SetSelectedFile(fileName);
                                NextButton.IsEnabled = true;
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        // An unsupported extension keeps the current step unchanged.
                        MessageBox.Show(this, Translations.File_type_not_supported, Translations.Error);
                        return;
                    }
                }
            }
            catch (Exception e2)
            {
                // Failures from the dialog, the PDF checks or copying the file are only logged,
                // and the window stays on the first step.
                Logger.Log("Error opening file: " + e2.Message);
            }
        }

        /// <summary>
        /// Records the choice, copies the file into the working folder, shows a thumbnail and the
        /// language picker, and preselects an OCR language. The caller must set _inputFileExtension
        /// first.
        /// </summary>
        private void SetSelectedFile(string fileName)
        {
            _selectedInputFilePath = fileName;
            CreateWorkingFilePath(fileName);

            // Images are decoded to give a real thumbnail; PDFs show a fixed vector icon instead.
            if (!_inputFileExtension.Contains("pdf"))
            {
                InputFileThumbNailVectorImage.Visibility = Visibility.Hidden;
                // The thumbnail is loaded from the user's original path, not from the working
                // copy.
                ImageSource thumbNailIS = new BitmapImage(new Uri(fileName, UriKind.Absolute));
                InputFileThumbNailImage.Source = thumbNailIS;
                InputFileThumbNailImage.Visibility = Visibility.Visible;
            }
            else
            {
                InputFileThumbNailImage.Visibility = Visibility.Hidden;
                InputFileThumbNailVectorImage.Visibility = Visibility.Visible;
            }

            InputFileLabel.Text = _inputFileBaseName + _inputFileExtension;
            ChooseButton.Visibility = Visibility.Collapsed;
            SeparatorBorder.Visibility = Visibility.Visible;
            InputFileStackPanel.Visibility = Visibility.Visible;
            ChooseLanguageLabel.Visibility = Visibility.Visible;
            SelectLanguageCombobox.Visibility = Visibility.Visible;

            // OCR languages
            // Pick the corresponding single type language from the selectorbox, or pick alternative ones
            string currentLanguage = WeldaVio.Core.ConfigurationManager.Configuration.ProfileName.ToLower();

            // Compares each combobox item's Tag with the lower-cased profile name; setting
            // SelectedItem raises SelectionChanged, which stores the Tag in _language.
            foreach (ComboBoxItem cboItem in SelectLanguageCombobox.Items)
            {
                string tmpLanguageString = cboItem.Tag.ToString().ToLower();

                // Example: a profile "nn-NO" that has no item of its own selects the "nb-NO" item
                // instead.
                if ((tmpLanguageString == currentLanguage) || (currentLanguage == "nn-no" && tmpLanguageString == "nb-no"))
                {
                    SelectLanguageCombobox.SelectedItem = cboItem;
                    break;
                }
            }

            // If no items are selected pick the first item
            if (SelectLanguageCombobox.SelectedItem == null)
            {
                // Fallback so that some language is always selected and _language gets set even
                // when the profile matches no item.
                SelectLanguageCombobox.SelectedItem = SelectLanguageCombobox.Items[0];
            }
        }

        /// <summary>
        /// Makes sure the OCR folder and its two sub-folders exist, empties them, and copies the
        /// chosen file into the OCR folder under its own name. It relies on _inputFileExtension
        /// already being set.
        /// </summary>
        private void CreateWorkingFilePath(string fileName)
        {
            // Create directory and sub-directories
            _ocrDirectory = Path.Combine(_service.DATA_DIRECTORY, "OCR_Files");
            if (!Directory.Exists(_ocrDirectory))
            {
                Directory.CreateDirectory(_ocrDirectory);
            }

            // The per-page folder is only filled by the PDF-to-text pipeline.
            _singlePageFilesDirectory = Path.Combine(_ocrDirectory, "singlePageFilesDirectory");
            if (!Directory.Exists(_singlePageFilesDirectory))
            {
                Directory.CreateDirectory(_singlePageFilesDirectory);
            }

            _OCRedFilesDirectory = Path.Combine(_ocrDirectory, "OCRedFilesDirectory");
            if (!Directory.Exists(_OCRedFilesDirectory))
            {
                Directory.CreateDirectory(_OCRedFilesDirectory);
            }

            // Clear all the files
            ClearDirectory(_ocrDirectory);
            // ClearDirectory removes files only, so clearing the OCR folder leaves the two
            // sub-folders in place; leftovers from an earlier run are gone before the copy.
            ClearDirectory(_singlePageFilesDirectory);
            ClearDirectory(_OCRedFilesDirectory);

            // Set a new file path
            _inputFileBaseName = Path.GetFileNameWithoutExtension(fileName); //without extension
            // Example: "C:\Scans\Invoice.PDF" with the lower-cased extension ".pdf" becomes
            // "...\OCR_Files\Invoice.pdf".
            _inputFilePath = Path.Combine(_ocrDirectory, _inputFileBaseName + _inputFileExtension); //with extension

            // Copy input files to new file path
            if (!File.Exists(_inputFilePath))
            {
                // File.Copy without an overwrite flag throws when the target exists, which this
                // check guards against.
                File.Copy(fileName, _inputFilePath);
            }
        }

        /// <summary>
        /// Moves from the file step to the format step and unlocks the second step indicator.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            SelectFileGrid.Visibility = Visibility.Collapsed;
            SaveAsGrid.Visibility = Visibility.Visible;
            TransitionButton1.IsChecked = true;
            TransitionButton2.IsEnabled = true;
            TransitionLabel2.Opacity = 1;
        }

        /// <summary>
        /// Each format button sets the display name, the extension and the service's format name
        /// together, then re-applies the extension to any save path already chosen.
        /// </summary>
        private void PDFRadioButton_Click(object sender, RoutedEventArgs e)
        {
            _saveAs = "PDF " + Translations.Document.ToLower();
            _outputFileExtension = ".pdf";
            _exportFormat = "pdf";
            ChooseSaveLocationButton.IsEnabled = true;

            // Has an effect only once a save path was picked; it then swaps that path's extension
            // to .pdf.
            FixOutputLocationLabelLength(_outputFileExtension);
            OutputFileThumbNailPDF.Visibility = Visibility.Visible;
            OutputFileThumbNailWORD.Visibility = Visibility.Collapsed;
            OutputFileThumbNailTXT.Visibility = Visibility.Collapsed;
        }

        private void WordRadioButton_Click(object sender, RoutedEventArgs e)
        {
            _saveAs = "Word " + Translations.Document.ToLower();
            _outputFileExtension = ".docx";
            _exportFormat = "word";
            ChooseSaveLocationButton.IsEnabled = true;

            FixOutputLocationLabelLength(_outputFileExtension);
            OutputFileThumbNailPDF.Visibility = Visibility.Collapsed;
            OutputFileThumbNailWORD.Visibility = Visibility.Visible;
            OutputFileThumbNailTXT.Visibility = Visibility.Collapsed;
        }

        private void TextRadioButton_Click(object sender, RoutedEventArgs e)
        {
            _saveAs = "TXT " + Translations.Document.ToLower();
            _outputFileExtension = ".txt";
            _exportFormat = "text";
            ChooseSaveLocationButton.IsEnabled = true;

            FixOutputLocationLabelLength(_outputFileExtension);
            OutputFileThumbNailPDF.Visibility = Visibility.Collapsed;
            OutputFileThumbNailWORD.Visibility = Visibility.Collapsed;
            OutputFileThumbNailTXT.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows a save dialog prefilled with the input's folder and base name, and shows it again
        /// while the chosen file exists but is locked; a cancel leaves the step unchanged.
        /// </summary>
        private void ChooseOutputLocation(object sender, RoutedEventArgs e)
        {
            try
            {
                // Get directory
                var tmpPath = Path.GetDirectoryName(_selectedInputFilePath);

                // Create SaveFileDialog object
                _sfd = new Microsoft.Win32.SaveFileDialog();
                _sfd.Title = Translations.Save_As + " " + _saveAs;
                // Example: "PDF document (*.pdf)|*.pdf" when PDF output is chosen.
                _sfd.Filter = _saveAs + " (*" + _outputFileExtension + ")|*" + _outputFileExtension;
                // Ends the folder with exactly one backslash: "C:\Scans" and "C:\Scans\ " both
                // become "C:\Scans\".
                _sfd.InitialDirectory = tmpPath.TrimEnd('\\', ' ') + @"\"; //save Inital directory
                // Appends " OCR" to the suggested name only for PDF to PDF, e.g. "Invoice OCR", so
                // the default does not equal the input's own name in that folder.
                _sfd.FileName = _inputFileBaseName + (_inputFileExtension.Contains("pdf") && _outputFileExtension.Contains("pdf") ? " OCR" : "");
                _sfd.AddExtension = true;

                // The dialog is shown again after each locked-file error, so only a cancel or an
                // acceptable path leaves the loop.
                while (true)
                {
                    // Show the save dialog.
                    var sfdResult = _sfd.ShowDialog();

                    if (sfdResult == false)
                    {
                        // If the user cancels, do nothin.
                        return;
                    }

                    // Accept the path unless the file exists and is locked, in which case show an error
                    if (!File.Exists(_sfd.FileName) || !FileHelper.IsFileLocked(_sfd.FileName))
                    {
                        break;
                    }
                    else
                    {
                        MessageBox.Show(this, Translations.Cannot_save_no_permission_or_file_in_use, Translations.Error);
                    }
                }

                // The call below normalises this path's extension and fills both labels.
                _outputFilePath = _sfd.FileName;
                ChooseSaveLocationButton.Visibility = Visibility.Collapsed;
                OutputLocationBorder.Visibility = Visibility.Visible;
                FixOutputLocationLabelLength(_outputFileExtension);
                // OCR can start only after a format and a path exist; a failure anywhere above is
                // swallowed by the empty catch, which leaves this button disabled.
                StartOCRButton.IsEnabled = true;
            }
            catch 
            { 
            }
        }

        /// <summary>
        /// Returns to the file step without clearing the chosen file or format.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            SaveAsGrid.Visibility = Visibility.Collapsed;
            SelectFileGrid.Visibility = Visibility.Visible;
            TransitionButton1.IsChecked = false;
            TransitionButton2.IsEnabled = false;
            TransitionLabel2.IsEnabled = false;
        }

        /// <summary>
        /// Picks the pipeline from the input and output extensions. PDF to PDF runs the server job,
        /// PDF to text splits the pages, and every other pair (an image to any format, PDF to Word)
        /// goes as one request. Each pipeline returns at its first await and finishes
        /// asynchronously.
        /// </summary>
        private void StartOCR(object sender, RoutedEventArgs e)
        {
            PerformingCanvas.Visibility = Visibility.Visible;
            PerformingBorder.Visibility = Visibility.Visible;
            TransitionButton2.IsChecked = true;
            TransitionButton3.IsEnabled = true;
            TransitionLabel3.Opacity = 1;

            // Stops a start without a chosen format.
            if (_outputFileExtension == "")
            {
                MessageBox.Show(this, Translations.You_must_provide_an_output_type, Translations.Error);
                return;
            }

            if (_inputFileExtension.Contains("pdf") && _outputFileExtension.Contains("pdf"))
            {
                OcrPdfToPdf();
                return;
            }

            if (_inputFileExtension.Contains("pdf") && _outputFileExtension.Contains("txt"))
            {
                OcrPdfToTxt();
                return;
            }

            OcrOther();
        }

        /// <summary>
        /// Sends the whole input copy as one OCR request on a background task, with an
        /// indeterminate progress bar, and then moves the result into place.
        /// </summary>
        private async void OcrOther()
        {
            _ocrRunning = true;
            Progressbar.IsIndeterminate = true;
            OcrStatusLabel.Content = Translations.Performing_OCR;
            OcrProgressLabel.Visibility = Visibility.Visible;
            Progressbar.Visibility = Visibility.Visible;
            CancelOCRButton.Visibility = Visibility.Visible;

            var success = false;
            await Task.Factory.StartNew(() =>
            {
                // The background task sets the temp path before the request, and MoveOutputFile
                // reads it afterwards on the UI thread.
                _tmpPath = Path.Combine(_OCRedFilesDirectory, "tmp");
                success = SendRequestForOneFile(_inputFilePath, _tmpPath);
            });

            // A cancel during the request, or a failed request that was already reported to the
            // user, discards the run and returns to the first step.
            if (_ocrCancelled || !success)
            {
                Reset();
                return;
            }

            if (!MoveOutputFile())
            {
                Reset();
                return;
            }
            // Reached only once the result sits at the chosen path; _ocrRunning is cleared last.
            PerformingCanvas.Visibility = Visibility.Collapsed;
            PerformingBorder.Visibility = Visibility.Collapsed;
            Progressbar.IsIndeterminate = false;
            SaveAsGrid.Visibility = Visibility.Collapsed;
            FinishGrid.Visibility = Visibility.Visible;
            TransitionButton3.IsChecked = true;
            _ocrRunning = false;
        }

        /// <summary>
        /// Uploads the input PDF as a server job and polls its status every five seconds. It then
        /// downloads the result into the temp path and deletes the server copy, mapping progress
        /// onto the bar along the way.
        /// </summary>
        private async void OcrPdfToPdf()
        {
            _ocrRunning = true;
            // Percent shown after upload and before download; recognition progress is spread over
            // the span between the two.
            double uploadedProgress = 10;
            double downloadingProgress = 90;

            var success = false;
            await Task.Factory.StartNew(() =>
            {
                try
                {
                    // This code runs on a worker thread, so UI updates are posted to the
                    // dispatcher instead of touching controls directly.
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate(object o)
                    {
                        Progressbar.Value = 0;
                        OcrProgressLabel.Content = Translations.OCR_uploading_document;
                    }, null);

                    if (string.IsNullOrEmpty(_pdfPassword))
                    {
                        // The password overload is used only for protected files; both calls pass
                        // an empty page list.
                        _ocrFileId = _service.ApiRequests.StartOcrPdf(_inputFilePath, _language, new List<int>());
                    }
                    else
                    {
                        _ocrFileId = _service.ApiRequests.StartOcrPdf(_inputFilePath, _pdfPassword, _language, new List<int>());
                    }

                    // A cancel during upload stops here; since _ocrFileId is already set,
                    // CancelOCR can cancel the server job.
                    if (_ocrCancelled) return;

                    Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate(object o)
                    {
                        Progressbar.Value = uploadedProgress;
                        OcrProgressLabel.Content = string.Format(Translations.OCR_recognizing_document, uploadedProgress);
                    }, null);

                    while (true)
                    {
                        var status = _service.ApiRequests.GetOcrPdfStatus(_ocrFileId);

                        // QUEUED and STARTED just wait; any other status is handled at once.
                        if (status != "QUEUED" && status != "STARTED")
                        {
                            if (Regex.IsMatch(status, @"^OCR_\d+"))
                            {
                                // Example: status "OCR_50" gives 10 + 50 / 100 × (90 − 10) = 50,
                                // shown on the bar and in the label.
                                var progress = Math.Round(uploadedProgress +
                                                          (Double.Parse(status.Replace("OCR_", "")) / 100.0 *
                                                           (downloadingProgress - uploadedProgress)));
                                Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback) delegate(object o)
                                {
                                    Progressbar.Value = progress;
                                    OcrProgressLabel.Content = string.Format(Translations.OCR_recognizing_document, progress);
                                }, null);
                            }
                            else if (status == "ABORTED")
                            {
                                // The server ended the job; returning leaves success false, so the
                                // UI thread resets.
                                return;
                            }
                            else if (status == "DONE")
                            {
                                break;
                            }
                            else
                            {
                                // Any other status becomes an exception whose message is the
                                // status text, which the catch below shows as an unexpected error.
                                throw new Exception(status);
                            }
                        }

                        // The wait comes after each check, so the first check is immediate and a
                        // cancel is noticed within about five seconds.
                        Thread.Sleep(5000); // Check status every five seconds

                        if (_ocrCancelled)
                        {
                            return;
                        }
                    }

                    Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate(object o)
                    {
                        Progressbar.Value = downloadingProgress;
                        OcrProgressLabel.Content = Translations.OCR_downloading_document;
                    }, null);

                    _tmpPath = Path.Combine(_OCRedFilesDirectory, "tmp");
                    // The download goes to the temp path, and the server copy is removed after it.
                    _service.ApiRequests.GetOcrPdf(_ocrFileId, _tmpPath);
                    _service.ApiRequests.RemoveOcrPdf(_ocrFileId);

                    if (_ocrCancelled) return;

                    // Set only when every step above finished without a cancel.
                    success = true;
                }
                catch (Exception ex)
                {
                    // Errors are shown on the UI thread. An invalid session shows nothing here,
                    // offline and web errors get the offline message, and the rest show their own
                    // message.
                    Dispatcher.Invoke(() =>
                    {
                        if (ex is InvalidSessionIdException)
                        {
                        }
                        else if (ex is NoInternetConnectionException || ex is WebException)
                        {
                            MessageBox.Show(this, Translations.Function_not_available_offline, Translations.Error);
                        }
                        else
                        {
                            MessageBox.Show(this, Translations.Unexpected_error + " (" + ex.Message + ")", Translations.Error);
                        }
                    });
                }
            });

            // A cancel or failure resets the window. On success the finish step is shown before
            // the file is moved, and a failed move resets again.
            if (_ocrCancelled || !success)
            {
                Reset();
                return;
            }

            PerformingCanvas.Visibility = Visibility.Collapsed;
            PerformingBorder.Visibility = Visibility.Collapsed;
            SaveAsGrid.Visibility = Visibility.Collapsed;
            FinishGrid.Visibility = Visibility.Visible;
            TransitionButton3.IsChecked = true;
            if (!MoveOutputFile())
            {
                Reset();
                return;
            }
            _ocrRunning = false;
        }

        /// <summary>
        /// Splits the PDF into one file per page, OCRs each page with its own request, merges the
        /// text results into the temp file and moves it into place. The bar goes from 5 through 95
        /// to 100.
        /// </summary>
        private async void OcrPdfToTxt()
        {
            _ocrRunning = true;
            var success = false;
            var progress = 0;
            OcrStatusLabel.Content = Translations.Splitting_PDF;
            List<string> inputFiles = null;

            await Task.Factory.StartNew(() =>
            {
                try
                {
                    if (string.IsNullOrEmpty(_pdfPassword))
                    {
                        // Page files are written to the single-page folder, and the returned list
                        // is the set of pages processed below.
                        inputFiles = PDFHelper.ExtractPages(_inputFilePath, _singlePageFilesDirectory);
                    }
                    else
                    {
                        inputFiles = PDFHelper.ExtractPages(_inputFilePath, _pdfPassword, _singlePageFilesDirectory);
                    }

                    success = true;
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show(this, Translations.Unexpected_error + " (" + ex.Message + ")", Translations.Error);
                    });
                }
            });

            if (!success || _ocrCancelled)
            {
                Reset();
                return;
            }

            Progressbar.Value = 5;
            OcrProgressLabel.Content = "5%";
            // Each page result goes to the OCRed folder under the page file's name with the output
            // extension, so ocrFiles stays aligned with inputFiles by index.
            var ocrFiles = new List<string>();
            foreach (var inputFile in inputFiles)
            {
                var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(inputFile);
                ocrFiles.Add(Path.Combine(_OCRedFilesDirectory, fileNameWithoutExtension + _outputFileExtension));
            }

            for (var i = 0; i < inputFiles.Count; i++)
            {
                OcrStatusLabel.Content = string.Format(Translations.Performing_OCR_on_page, i + 1, inputFiles.Count);

                // The lambda captures the loop variable i; awaiting each task before the loop
                // advances keeps i fixed while the task reads it, so pages go one at a time.
                await Task.Factory.StartNew(() =>
                {
                    success = SendRequestForOneFile(inputFiles[i], ocrFiles[i]);
                });

                // One failed or cancelled page stops the whole run, and Reset then clears the
                // results of earlier pages.
                if (_ocrCancelled || !success)
                {
                    Reset();
                    return;
                }

                // Maps finished pages onto 5–95: with four pages, page 2 gives round(2 / 4 × 90) +
                // 5 = 50, and page 4 gives 95.
                progress = (int)Math.Round((float)(i + 1) / inputFiles.Count * 90.0) + 5;
                Progressbar.Value = progress;
                OcrProgressLabel.Content = progress + "%";
            }

            OcrStatusLabel.Content = Translations.Merging_files_into_one;
            _tmpPath = Path.Combine(_OCRedFilesDirectory, "tmp");
            // MergeTxt only logs its own failures; a missing temp file then shows up as an error
            // from MoveOutputFile.
            MergeTxt(ocrFiles, _tmpPath);
            if (!MoveOutputFile())
            {
                Reset();
                return;
            }
            // Adds the last 5 percent after the move, so 95 becomes 100.
            Progressbar.Value = progress + 5;
            OcrProgressLabel.Content = (progress + 5) + "%";
            PerformingCanvas.Visibility = Visibility.Collapsed;
            PerformingBorder.Visibility = Visibility.Collapsed;
            SaveAsGrid.Visibility = Visibility.Collapsed;
            FinishGrid.Visibility = Visibility.Visible;
            TransitionButton3.IsChecked = true;
            _ocrRunning = false;
        }

        /// <summary>
        /// False, after telling the user, when the result cannot be put at the chosen path, for
        /// example a destination in use or a result that is missing.
        /// </summary>
        private bool MoveOutputFile()
        {
            try
            {
                // File.Move throws when the destination exists, so an existing file at the chosen
                // path is deleted first; this is how the save dialog's overwrite choice takes
                // effect.
                if (File.Exists(_outputFilePath))
                {
                    File.Delete(_outputFilePath);
                }

                File.Move(_tmpPath, _outputFilePath);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including a missing temp file or a locked destination, is shown to
                // the user, and the caller then resets.
                MessageBox.Show(this, Translations.Cannot_save_no_permission_or_file_in_use + " (" + ex.Message + ")", Translations.Error);
                return false;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CancelOCR();
        }

        /// <summary>
        /// Marks the run as cancelled and, when a server PDF job id exists, asks the server to
        /// cancel it on a background task, ignoring errors. A running pipeline sees the flag at its
        /// next check and resets itself; with nothing running, the window resets at once.
        /// </summary>
        public void CancelOCR()
        {
            _ocrCancelled = true;

            if (_ocrFileId != null)
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        _service.ApiRequests.CancelOcrPdf(_ocrFileId);
                    }
                    catch (Exception)
                    {
                    }
                });
            }

            // While a run is active, only the cancelling indicator is shown; Reset is left to the
            // pipeline, which calls it once its background step returns.
            if (_ocrRunning)
            {
                OcrStatusLabel.Content = Translations.Cancelling;
                OcrProgressLabel.Visibility = Visibility.Collapsed;
                Progressbar.Visibility = Visibility.Collapsed;
                CancellingProgress.Visibility = Visibility.Visible;
                CancelOCRButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                Reset();
            }
        }

        /// <summary>
        /// Makes one OCR request from a worker thread after checking the user's remaining quota. It
        /// returns false, after showing a message on the UI thread, when the quota is used up or
        /// the request fails.
        /// </summary>
        private bool SendRequestForOneFile(string filePath, string outputPath)
        {
            try
            {
                // Refreshes UserInfo.OCRRequests before the check. Example: Total 100 and Used 100
                // fails, Used 99 passes, and Total 0 always fails.
                _service.GetOCRRequests();
                if (_service.UserInfo.OCRRequests.Total > 0 && _service.UserInfo.OCRRequests.Used < _service.UserInfo.OCRRequests.Total)
                {
                    if (string.IsNullOrEmpty(_pdfPassword))
                    {
                        // Writes the result for filePath to outputPath in _exportFormat with the
                        // chosen language. The password overload is taken whenever _pdfPassword is
                        // set, including for the per-page requests of OcrPdfToTxt.
                        _service.OCRForSingleFile(_language, filePath, outputPath, _exportFormat, OCRProvider.ABBYY);
                    }
                    else
                    {
                        _service.OCRForSingleFile(_language, filePath, _pdfPassword, outputPath, _exportFormat, OCRProvider.ABBYY);
                    }
                }
                else
                {
                    // Message boxes need the UI thread, since this method runs inside background
                    // tasks.
                    Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show(this, Translations.No_OCR_pages_available, Translations.Error);
                    });
                    return false;
                }
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(() =>
                {
                    if (ex is InvalidSessionIdException)
                    {
                    }
                    else if (ex is NoInternetConnectionException || ex is WebException)
                    {
                        MessageBox.Show(this, Translations.Function_not_available_offline, Translations.Error);
                    }
                    else
                    {
                        var errorMessage = ex.Message;
                        // The service's code for a rejected file type is mapped to a localized
                        // message and logged; other messages are shown as they are.
                        if (errorMessage == "OCR_FILE_TYPE_INVALID")
                        {
                            MessageBox.Show(this, Translations.The_input_file_is_invalid, Translations.Error);
                            Logger.Log(errorMessage);
                        }
                        else
                        {
                            MessageBox.Show(this, Translations.Unexpected_error + " (" + errorMessage + ")", Translations.Error);
                        }
                    }
                });

                return false;
            }

            return true;
        }

        /// <summary>
        /// Joins the per-page text files into one file at outputFilePath, with five line breaks
        /// between pages; when the output format is not text, it only shows an error.
        /// </summary>
        private void MergeTxt(List<string> files, string outputFilePath)
        {
            try
            {
                if (_outputFileExtension.ToLower().Contains("txt"))
                {
                    // OpenOrCreate does not truncate an existing file; the temp path lies in the
                    // OCRed folder, which is emptied when a file is chosen and on Reset.
                    var output = new FileStream(outputFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                    var i = 1;
                    foreach (var file in files)
                    {
                        // Appends a line break to the end of every page file except the last,
                        // changing those files on disk before they are copied.
                        if (file != files.Last())
                        {
                            File.AppendAllText(file, Environment.NewLine);
                        }

                        var input = File.OpenRead(file);
                        byte[] buffer = new byte[2048];
                        int count;

                        // The separator goes before each file after the first, so three pages get
                        // two separators.
                        if (i > 1)
                        {
                            // Add lines between files
                            string linebreakString = Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine;
                            // The separator is written as ASCII bytes, while page contents are
                            // copied byte for byte.
                            output.Write(Encoding.ASCII.GetBytes(linebreakString), 0, Encoding.ASCII.GetByteCount(linebreakString));
                        }

                        // Copies in 2048-byte chunks until Read returns 0.
                        while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, count);
                        }

                        input.Close();
                        i++;
                    }

                    output.Close();
                }
                else
                {
                    MessageBox.Show(this, Translations.There_was_an_error_please_try_again, Translations.Error);
                }
            }
            catch (Exception e)
            {
                // Errors are only logged, so the caller goes on to MoveOutputFile either way.
                Logger.Log(e.ToString());
            }
        }

        /// <summary>
        /// Cancels a running OCR, which resets itself later, or else resets at once; either way the
        /// window is hidden.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Stop OCR if running
            if (_ocrRunning)
            {
                CancelOCR();
            }
            else
            {
                Reset();
            }

            this.Hide();
        }

        /// <summary>
        /// Opens the result. PDFs open in the application's PDF reader with the input PDF's
        /// password or an empty one; other formats open with the shell's default program. The
        /// window hides either way.
        /// </summary>
        private void OpenDocument(object sender, RoutedEventArgs e)
        {
            if (File.Exists(_outputFilePath))
            {
                if (_outputFileExtension.Contains("pdf"))
                {
                    if (string.IsNullOrEmpty(_pdfPassword))
                    {
                        PDFReaderInstanceManager.OpenDocument(_outputFilePath, "");
                    }
                    else
                    {
                        PDFReaderInstanceManager.OpenDocument(_outputFilePath, _pdfPassword);
                    }
                }
                else
                {
                    Process.Start(_outputFilePath);
                }
            }
            else
            {
                // Shown when nothing is found at the chosen path any more.
                MessageBox.Show(this, Translations.The_document_has_been_deleted_or_moved, Translations.Error);
            }

            this.Hide();
        }

        private void StartOver(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        // Helpers
        private void SelectLanguageCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marks the routed event handled so it goes no further up the tree.
            e.Handled = true;
            ComboBoxItem selectedItem = (ComboBoxItem)SelectLanguageCombobox.SelectedItem;

            // An item with an empty Tag leaves the previous language in place.
            if (!string.IsNullOrEmpty(selectedItem.Tag.ToString()))
            {
                _language = selectedItem.Tag.ToString();
            }
        }

        /// <summary>
        /// Deletes the files directly inside the folder, not its sub-folders. A missing folder,
        /// including an empty path, is skipped, and the first failing delete stops the loop with
        /// only a console message.
        /// </summary>
        private void ClearDirectory(string directoryPath)
        {
            try
            {
                if (Directory.Exists(directoryPath))
                {
                    foreach (var file in Directory.GetFiles(directoryPath))
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Clear directory error" + e.Message);
            }
        }

        /// <summary>
        /// Replaces everything after the last dot of the chosen path with the given extension and
        /// refreshes both labels; it does nothing before a path is chosen. Example:
        /// "C:\Out\scan.pdf" with ".docx" becomes "C:\Out\scan.docx".
        /// </summary>
        private void FixOutputLocationLabelLength(string @extension)
        {
            if (!string.IsNullOrEmpty(_outputFilePath))
            {
                // Remove extension if any
                if (_outputFilePath.LastIndexOf(".") > 0)
                {
                    _outputFilePath = _outputFilePath.Substring(0, _outputFilePath.LastIndexOf("."));
                }

                // Add extension
                _outputFilePath += extension;
                OutputLocationLabel.Text = _outputFilePath;
                OutputFileLabel.Text = Path.GetFileName(_outputFilePath);
            }
        }

        /// <summary>
        /// Returns every panel, button and label to the first step, clears the password, format and
        /// flags, and empties the page and result folders. The input copy in the OCR folder stays
        /// until the next selection clears it.
        /// </summary>
        private void Reset()
        {
            // Reset grids
            SelectFileGrid.Visibility = Visibility.Visible;
            SaveAsGrid.Visibility = Visibility.Collapsed;
            FinishGrid.Visibility = Visibility.Collapsed;
            PerformingCanvas.Visibility = Visibility.Collapsed;
            PerformingBorder.Visibility = Visibility.Collapsed;

            // Reset transition buttons
            TransitionButton1.IsEnabled = true;
            TransitionButton1.IsChecked = false;
            TransitionButton2.IsEnabled = false;
            TransitionButton2.IsChecked = false;
            TransitionButton3.IsEnabled = false;
            TransitionButton3.IsChecked = false;
            TransitionLabel1.Opacity = 1;
            TransitionLabel2.Opacity = 0.5;
            TransitionLabel3.Opacity = 0.5;

            // Reset ChooseFile elements
            ChooseButton.Visibility = Visibility.Visible;
            InputFileStackPanel.Visibility = Visibility.Collapsed;
            InputFileLabel.Text = "Placeholder";
            SeparatorBorder.Visibility = Visibility.Collapsed;
            ChooseLanguageLabel.Visibility = Visibility.Collapsed;
            SelectLanguageCombobox.Visibility = Visibility.Hidden;
            NextButton.IsEnabled = false;

            // Reset SaveAs elements
            WordRadioButton.IsChecked = false;
            PDFRadioButton.IsChecked = false;
            TextRadioButton.IsChecked = false;
            ChooseSaveLocationButton.Visibility = Visibility.Visible;
            ChooseSaveLocationButton.IsEnabled = false;
            OutputLocationBorder.Visibility = Visibility.Collapsed;
            OutputLocationLabel.Text = "Placeholder";
            StartOCRButton.IsEnabled = false;

            // Reset input thumbnails
            InputFileThumbNailImage.Visibility = Visibility.Hidden;
            InputFileThumbNailVectorImage.Visibility = Visibility.Hidden;

            // Reset Finish elements
            OutputFileThumbNailPDF.Visibility = Visibility.Collapsed;
            OutputFileThumbNailWORD.Visibility = Visibility.Collapsed;
            OutputFileThumbNailTXT.Visibility = Visibility.Collapsed;

            _pdfPassword = null;
            _outputFileExtension = "";
            _exportFormat = "";
            OcrProgressLabel.Content = "";
            Progressbar.Value = 0;
            OutputFileLabel.Text = "Placeholder";
            _ocrRunning = false;
            // Clearing both flags here is what ends a cancelled run, since the pipelines call
            // Reset after they see the cancel flag.
            _ocrCancelled = false;

            // Reset OCR progress page
            OcrStatusLabel.Content = Translations.Performing_OCR;
            OcrProgressLabel.Visibility = Visibility.Visible;
            Progressbar.Visibility = Visibility.Visible;
            CancellingProgress.Visibility = Visibility.Collapsed;
            CancelOCRButton.Visibility = Visibility.Visible;

            // Reset ocr directories
            ClearDirectory(_singlePageFilesDirectory);
            ClearDirectory(_OCRedFilesDirectory);
        }
        #endregion
    }
}
