using System;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Net;
using Ionic.Zip; // Third party library: DotNetZip http://dotnetzip.codeplex.com/

using WeldaVio.Helpers;

namespace WeldaVio.OfflineContent
{

    /// <summary>
    /// Downloads the dictonaries ands the voices
    /// </summary>
    public class DownloadItem
    {
        #region Fields

        // Folder to save the download in.
        private string _downloadFolder;

        // Has the download been cancelled?
        private bool _downloadCancelled;

        // Event handlers.
        private EventHandlerList _events = new EventHandlerList();

        #endregion

        #region Properties
        
        /// <summary>
        /// Status of the download, for example pending, downloading, cancelled or error.
        /// </summary>
        public DownloadItemStatus Status { get; private set; }

        /// <summary>
        /// Name of the file on the server.
        /// </summary>
        public string Filename { get; private set; }

        /// <summary>
        /// Url to retrieve the download from.
        /// </summary>
        public string DownloadUrl { get; private set; }

        /// <summary>
        /// Determies if is a voice or dictionary to download.
        /// </summary>
        public DownloadItemType Type { get; private set; }

        /// <summary>
        /// Language name in short.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Number of bytes downloaded.
        /// </summary>
        public long Downloaded { get; private set; }

        /// <summary>
        /// Total size to be downloaded.
        /// </summary>
        public long Size { get; private set; }

        /// <summary>
        /// Progress of the download as a fraction between 0 and 1.
        /// </summary>
        public float Progress
        {
            get
            {
                // An unknown size (0) gives 0 rather than a division by zero; 2,097,152 of
                // 8,388,608 bytes gives 0.25.
                if (Size == 0) return 0;
                return (float)Downloaded / Size;
            }
        }

        #endregion

        public DownloadItem(string downloadFolder, DownloadItemType type, string name, bool getSize = true)
        {
            _downloadFolder = downloadFolder;

            Status = DownloadItemStatus.NotStarted;
            // Filename is e.g. "dictionary_en-GB.zip" or "generaldictionary_en-GB.zip". A file of this name already in the download
            // folder is taken as a partial download, and its length as the resume offset.
            Filename = type.ToString().ToLowerInvariant() + "_" + name + ".zip";
            DownloadUrl = OfflineContentHelper.GetDownloadItemDownloadUrl(type, name);

            Type = type;
            Name = name;

            // Check if a partial download exists.
            if (File.Exists(Path.Combine(_downloadFolder, Filename))) Downloaded = (new FileInfo(Path.Combine(_downloadFolder, Filename))).Length;
            else Downloaded = 0;

            // Set as unkown.
            Size = 0;

            // Passing false skips the HEAD request; the size constructor does this when the size
            // is already stored.
            if (getSize)
            {
                // Check the size of the download in a background thread to allow kickoff of dictionary downloads to happen quickly.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        HttpWebRequest request = WebRequestFactory.CreateWebRequest(DownloadUrl);
                        request.Method = "HEAD";

                        string lengthHeader = "";
                        using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                        {
                            lengthHeader = response.GetResponseHeader("Content-Length");
                        }

                        long length = 0;
                        // A missing or non-numeric Content-Length leaves Size at 0, yet
                        // OnSizeFetched is still raised.
                        if (long.TryParse(lengthHeader, out length))
                        {
                            Size = length;
                            // A file already as long as the reported size needs no download, only
                            // unzipping; an item that has started meanwhile keeps its own status.
                            if (Size == Downloaded && Status == DownloadItemStatus.NotStarted) Status = DownloadItemStatus.Downloaded;
                        }

                        TriggerSizeFetched();
                    }
                    catch (WebException)
                    {
                        TriggerConnectionError();
                    }
                });
            }
        }

        public DownloadItem(string downloadFolder, DownloadItemType type, string name, long size)
            : this(downloadFolder, type, name, false)
        {
            // This runs after the chained constructor has measured the local file, so Downloaded
            // is already set for the comparison.
            Size = size;
            if (Size == Downloaded) Status = DownloadItemStatus.Downloaded;
        }

        /// <summary>
        /// Starts the download.
        /// </summary>
        public void StartDownload()
        {
            // A second call while downloading is ignored, so two tasks never append to the same
            // file.
            if (Status == DownloadItemStatus.Downloading) return;
            Status = DownloadItemStatus.Downloading;

            Task.Factory.StartNew(() =>
            {
                int tries = 0;
                int maxTries = 10;

                while (true)
                {
                    try
                    {
                        using (FileStream fs = File.Open(Path.Combine(_downloadFolder, Filename), FileMode.Append))
                        {
                            HttpWebRequest request = WebRequestFactory.CreateWebRequest(DownloadUrl);
                            // The Range start must equal the bytes already on disk, because the
                            // file is opened in Append mode. With 1,048,576 bytes saved, the
                            // request asks for "bytes=1048576-" and the new bytes land right after
                            // the old ones.
                            request.AddRange(Downloaded);

                            using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                            {
                                using (Stream stream = response.GetResponseStream())
                                {
                                    int read = 0;
                                    byte[] chunk = new byte[8192];

                                    while ((read = stream.Read(chunk, 0, 8192)) != 0)
                                    {
                                        // Cancellation is seen only between 8 KB chunks, and the
                                        // chunk just read is not written.
                                        if (_downloadCancelled) break;

                                        Downloaded += read;

                                        fs.Write(chunk, 0, read);
                                        TriggerChunkDownloaded();
                                    }
                                }
                            }

                        }

                        // This check runs after the using blocks, so the file is already closed
                        // when it is deleted.
                        if (_downloadCancelled)
                        {
                            Status = DownloadItemStatus.Cancelled;
                            File.Delete(Path.Combine(_downloadFolder, Filename));
                        }
                        else
                        {
                            // The end of the response stream marks completion; Downloaded is not
                            // compared with Size here.
                            Status = DownloadItemStatus.Downloaded;
                            TriggerDownloaded();
                        }
                    }
                    catch (IOException)
                    {
                        // An IOException is retried after a 100 ms pause. The eleventh failure
                        // makes tries exceed maxTries, so there are at most 11 attempts. Each
                        // retry reopens the file and resumes from Downloaded, which already counts
                        // the bytes written before the failure.
                        tries++;
                        if (tries > maxTries)
                        {
                            Status = DownloadItemStatus.NotStarted;
                            TriggerDownloadError();
                            break; // Terminate the task.
                        }
                        Thread.Sleep(100); // Delay before trying again.
                        continue; // Try again.
                    }
                    catch (WebException)
                    {
                        Status = DownloadItemStatus.NotStarted;
                        // A web failure raises both events: the manager reports the connection
                        // problem, then frees the slot. Status is set to Pending first, so the
                        // StartDownloads run from the error handler may start this item again.
                        TriggerConnectionError();
                        TriggerDownloadError();
                    }
                    catch (Exception)
                    {
                        Status = DownloadItemStatus.NotStarted;
                        TriggerDownloadError();
                    }
                    break; // Terminate the task.
                }
            });
        }

        /// <summary>
        /// Cancels the download a file.
        /// </summary>
        public void CancelDownload()
        {
            // A running task sees this flag at its next chunk and deletes its partial file itself;
            // a finished file is deleted here straight away.
            _downloadCancelled = true; // Create a cancel flag.

            // If already downloaded delete the local file.
            if (Status == DownloadItemStatus.Downloaded && File.Exists(Path.Combine(_downloadFolder, Filename)))
            {
                File.Delete(Path.Combine(_downloadFolder, Filename));
                Status = DownloadItemStatus.Cancelled;
            }
        }

        /// <summary>
        /// Extracts a file from the compression.
        /// </summary>
        /// <param name="outputPath">Folder in which the file should be output to.</param>
        public void Unzip(string outputPath)
        {
            // A repeated call while unzipping is ignored.
            if (Status == DownloadItemStatus.Unzipping) return;
            Status = DownloadItemStatus.Unzipping;

            outputPath = Path.Combine(outputPath, Name);

            Task.Factory.StartNew(() =>
            {
                // Clearing the folder first removes files left by an earlier install of the same
                // pack.
                try
                {
                    // Setup output directory.
                    if (Directory.Exists(outputPath)) Directory.Delete(Path.Combine(outputPath), true);
                    Directory.CreateDirectory(outputPath);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error while creating output folder for download item " + ex.Message);
                    Status = DownloadItemStatus.Error;
                    TriggerUnzipError();
                    return;
                }

                // Unpack zip file.
                using (ZipFile zip = ZipFile.Read(Path.Combine(_downloadFolder, Filename)))
                {
                    foreach (ZipEntry entry in zip)
                    {
                        try
                        {
                            // An entry resolving outside the pack folder stops the whole unzip
                            // with status Error. Any failing entry returns before the zip is
                            // deleted, so the downloaded zip stays on disk.
                            if (!IsInsideFolder(outputPath, entry.FileName))
                                throw new IOException("Zip entry outside output folder: " + entry.FileName);

                            entry.Extract(outputPath, ExtractExistingFileAction.OverwriteSilently);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Error while unzipping download item " + ex.Message);
                            Status = DownloadItemStatus.Error;
                            TriggerUnzipError();
                            return;
                        }
                    }
                }

                // Delete zip file.
                File.Delete(Path.Combine(_downloadFolder, Filename));

                // Renaming any multi dictionary languages to their region specific identifier.
                if (Type == DownloadItemType.Dictionary && (Name == "en-AU" || Name == "es-US" || Name == "fr-CA"))
                {
                    // These packs ship with file names of another region. Renaming them to Name
                    // lets GetOfflineDictionaries find name + "_dictionary.dat", e.g.
                    // "en-GB_dictionary.dat" in the "en-AU" folder becomes "en-AU_dictionary.dat".
                    foreach (string file in Directory.GetFiles(outputPath))
                    {
                        string filename = file.Remove(0, file.LastIndexOf('\\') + 1);
                        if (Name == "en-AU") filename = filename.Replace("en-GB", Name);
                        else if (Name == "es-US") filename = filename.Replace("es-ES", Name);
                        else if (Name == "fr-CA") filename = filename.Replace("fr-FR", Name);

                        File.Move(file, Path.Combine(outputPath, filename));
                    }
                }

                // Move any files in sub-folder "vox" up to unpack folder.
                string voxDir = Path.Combine(outputPath, "vox");
                // Voice files are lifted out of "vox" because GetOfflineVoices only looks at the
                // top level of the voice folder.
                if (Type == DownloadItemType.Voice && Directory.Exists(voxDir))
                {
                    foreach (string voxFile in Directory.GetFiles(voxDir))
                    {
                        string filename = voxFile.Remove(0, voxFile.LastIndexOf('\\') + 1);
                        File.Move(voxFile, Path.Combine(outputPath, filename));
                    }

                    // The non-recursive delete needs vox to be empty once its files have been
                    // moved.
                    Directory.Delete(voxDir);
                }

                // The status is set before the event so the handler sees Unzipped.
                Status = DownloadItemStatus.Unzipped; // Update status.
                TriggerUnzipped();
            });
        }

        /// <summary>
        /// Checks that an archive entry resolves to a location within the given folder.
        /// </summary>
        private static bool IsInsideFolder(string folder, string entryName)
        {
            // The trailing separator stops a sibling folder from matching by prefix. With base
            // "...\en-GB\", an entry resolving to "...\en-GB2\a.dat" fails. GetFullPath also
            // resolves ".." segments, so "..\a.dat" lands outside the folder and fails too.
            string basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(Path.Combine(folder, entryName));
            // An ordinal, case-insensitive comparison matches how Windows paths compare.
            return target.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        #region Events

        private static readonly object _eventSizeFetched = new object();

        public event EventHandler<EventArgs> OnSizeFetched
        {
            add { _events.AddHandler(_eventSizeFetched, value); }
            remove { _events.RemoveHandler(_eventSizeFetched, value); }
        }

        private void TriggerSizeFetched()
        {
            EventHandler<EventArgs> handler = (EventHandler<EventArgs>)_events[_eventSizeFetched];
            if (handler != null) handler(this, null);
        }

        #endregion

        #region Events 2

        private static readonly object _eventDownloadError = new object();

        public event EventHandler<EventArgs> OnDownloadError
        {
            add { _events.AddHandler(_eventDownloadError, value); }
            remove { _events.RemoveHandler(_eventDownloadError, value); }
        }

        private void TriggerDownloadError()
        {
            EventHandler<EventArgs> handler = (EventHandler<EventArgs>)_events[_eventDownloadError];
            if (handler != null) handler(this, null);
        }

        #endregion

        #region Events 3

        private static readonly object _eventChunkDownloaded = new object();

        public event EventHandler<EventArgs> OnChunkDownloaded
        {
            add { _events.AddHandler(_eventChunkDownloaded, value); }
            remove { _events.RemoveHandler(_eventChunkDownloaded, value); }
        }

        private void TriggerChunkDownloaded()
        {
            EventHandler<EventArgs> handler = (EventHandler<EventArgs>)_events[_eventChunkDownloaded];
            if (handler != null) handler(this, null);
        }

        #endregion

        #region Events 4

        private static readonly object _eventDownloaded = new object();

        public event EventHandler<EventArgs> OnDownloaded
        {
            add { _events.AddHandler(_eventDownloaded, value); }
            remove { _events.RemoveHandler(_eventDownloaded, value); }
        }

        private void TriggerDownloaded()
        {
            EventHandler<EventArgs> handler = (EventHandler<EventArgs>)_events[_eventDownloaded];
            if (handler != null) handler(this, null);
        }

        #endregion

        #region Events 5

        private static readonly object _eventUnzipped = new object();

        public event EventHandler<EventArgs> OnUnzipped
        {
            add { _events.AddHandler(_eventUnzipped, value); }
            remove { _events.RemoveHandler(_eventUnzipped, value); }
        }

        private void TriggerUnzipped()
        {
            EventHandler<EventArgs> handler = (EventHandler<EventArgs>)_events[_eventUnzipped];
            if (handler != null) handler(this, null);
        }

        #endregion

        #region Events 6

        private static readonly object _eventUnzipError = new object();

        public event EventHandler<EventArgs> OnUnzipError
        {
            add { _events.AddHandler(_eventUnzipError, value); }
            remove { _events.RemoveHandler(_eventUnzipError, value); }
        }

        private void TriggerUnzipError()
        {
            EventHandler<EventArgs> handler = (EventHandler<EventArgs>)_events[_eventUnzipError];
            if (handler != null) handler(this, null);
        }

        #endregion

        #region Events 7

        private static readonly object _eventConnectionError = new object();

        public event EventHandler<EventArgs> OnConnectionError
        {
            add { _events.AddHandler(_eventConnectionError, value); }
            remove { _events.RemoveHandler(_eventConnectionError, value); }
        }

        private void TriggerConnectionError()
        {
            EventHandler<EventArgs> handler = (EventHandler<EventArgs>)_events[_eventConnectionError];
            if (handler != null) handler(this, null);
        }

        #endregion
    }
}
