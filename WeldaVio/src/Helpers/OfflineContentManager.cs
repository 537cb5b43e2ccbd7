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

namespace WeldaVio.Helpers
{
    /// <summary>
    /// Event arguments carrying a log message.
    /// </summary>
    public class LogEventArgs : EventArgs
    {
        private string _message;

        /// <summary>
        /// The log message.
        /// </summary>
        public string Message
        {
            get { return _message; }
        }

        public LogEventArgs(string message)
        {
            _message = message;
        }
    }

    /// <summary>
    /// Controls the downloading, removal and retrieval of offline content.
    /// </summary>
    public class OfflineContentManager
    {
        #region Fields;

        // WeldaVio service.
        private WeldaVioService _service;

        // Download list status stream.
        private FileStream _downloadQueueFile;

        // Name of the file holding the download queue.
        private string _downloadQueueFilename = "DownloadQueue.csv";

        // Allowed concurrent downloads.
        private int _maxConcurrentDownloads = 4;

        // Current downloads.
        private int _currentDownloads;

        // Dictionaries found offline.
        private List<string> _offlineDictionaries = new List<string>();

        // Voices found offline.
        private List<string> _offlineVoices = new List<string>();

        // Event handlers.
        private EventHandlerList _events = new EventHandlerList();

        #endregion

        #region Properties

        /// <summary>
        /// Downloads full path .
        /// </summary>
        public string DownloadFolder { get; private set; }

        /// <summary>
        /// Voices full path .
        /// </summary>
        public string VoicesFolder { get; private set; }

        /// <summary>
        /// Dictionaries full path .
        /// </summary>
        public string DictionariesFolder { get; private set; }

        /// <summary>
        /// List of files to be downloaded.
        /// </summary>
        public List<DownloadItem> DownloadQueue { get; private set; }

        /// <summary>
        /// List of dictionaries already downloaded.
        /// </summary>
        public List<string> OfflineDictionaries { get { return _offlineDictionaries; } }

        /// <summary>
        /// List of voices already downloaded.
        /// </summary>
        public List<string> OfflineVoices { get { return _offlineVoices; } }

        #endregion

        /// <summary>
        /// Constructor of OfflineContenManager
        /// </summary>
        /// <param name="service">WeldaVio Service.</param>
        /// <param name="weldaVioDataFolder"> Contains the offline content such as dictionaries. </param>
        public OfflineContentManager(WeldaVioService service, string weldaVioDataFolder)
        {
            _service = service;
            DownloadFolder = Path.Combine(weldaVioDataFolder, "Download");
            VoicesFolder = Path.Combine(weldaVioDataFolder, "Voices");
            DictionariesFolder = Path.Combine(weldaVioDataFolder, "Dictionaries");

            // Returning here leaves both lists empty and DownloadQueue and the queue file unset.
            if (!CheckFolders()) return;

            GetOfflineVoices();
            GetOfflineDictionaries();

            // The queue file stays open for the manager's lifetime and is rewritten in place by
            // StoreDownloadQueue. OpenOrCreate gives an empty queue on first run.
            _downloadQueueFile = File.Open(Path.Combine(weldaVioDataFolder, _downloadQueueFilename), FileMode.OpenOrCreate, FileAccess.ReadWrite);
            DownloadQueue = new List<DownloadItem>();
            GetDownloadQueue();
        }

        /// <summary>
        /// Checks if the required folders contianing the downloads is available under the application data.
        /// </summary>
        private bool CheckFolders()
        {
            try
            {
                //Checks if the folder exists. If not it will make one.

                if (!Directory.Exists(DownloadFolder)) Directory.CreateDirectory(DownloadFolder);
                if (!Directory.Exists(VoicesFolder)) Directory.CreateDirectory(VoicesFolder);
                if (!Directory.Exists(DictionariesFolder)) Directory.CreateDirectory(DictionariesFolder);

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error checking folder in OfflineContentManager: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Updates the list of found offline voices and dictionaries.
        /// </summary>
        public void UpdateOfflineContent()
        {
            GetOfflineVoices();
            GetOfflineDictionaries();
        }

        /// <summary>
        /// Populates the offline dictionaries list based if the files are available in the system.
        /// </summary>
        private void GetOfflineDictionaries()
        {
            if (!Directory.Exists(DictionariesFolder)) return;
            _offlineDictionaries.Clear();

            // Scan the directory for any valid supported dictionaries.
            foreach (string folder in Directory.GetDirectories(DictionariesFolder))
            {
                // Keeps the last path segment: "...\Dictionaries\en-GB" gives "en-GB".
                string name = folder.Remove(0, folder.LastIndexOf('\\') + 1);

                if (OfflineContentHelper.IsValidDictionary(name))
                {
                    string path = Path.Combine(DictionariesFolder, name);

                    // A dictionary counts as installed only when all five data files exist, so a
                    // half-unpacked folder is not listed.
                    if (
                        File.Exists(Path.Combine(path, name + "_dictionary.dat"))
                        && File.Exists(Path.Combine(path, name + "_constants.dat"))
                        && File.Exists(Path.Combine(path, name + "_unigrams.dat"))
                        && File.Exists(Path.Combine(path, name + "_bigrams.dat"))
                        && File.Exists(Path.Combine(path, name + "_trigrams.dat"))
                        )
                    {
                        _offlineDictionaries.Add(name);
                    }
                }
            }
        }

        /// <summary>
        /// Populates the offline voices list based if the files are available in the system.
        /// </summary>
        private void GetOfflineVoices()
        {
            if (!Directory.Exists(VoicesFolder)) return;
            _offlineVoices.Clear();

            // Scan the directory for any valid supported voices.
            foreach (string folder in Directory.GetDirectories(VoicesFolder))
            {
                string name = folder.Remove(0, folder.LastIndexOf('\\') + 1);

                if (OfflineContentHelper.IsValidVoice(name))
                {
                    string path = Path.Combine(VoicesFolder, name);

                    if (
                        File.Exists(Path.Combine(path, OfflineContentHelper.GetVoiceLangFilename(name)))
                        && File.Exists(Path.Combine(path, OfflineContentHelper.GetVoiceVoxFilename(name)))
                        )
                    {
                        _offlineVoices.Add(name);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a dictionary in to the download queue. And the start the download if not progress.
        /// </summary>
        /// <param name="dictionaryName">Language name in short.</param>
        public void AddDictionaryDownload(string dictionaryName)
        {
            if (!OfflineContentHelper.IsValidDictionary(dictionaryName)) return;

            #region Check if the dictionary has already been downloaded.
            // An installed dictionary is not queued and does not trigger StartDownloads.
            if (_offlineDictionaries.Contains(dictionaryName))
            {
                return;
            }
            #endregion

            //Checks if the item is not already queued.
            if (DownloadQueue.Count(item => item.Type == DownloadItemType.Dictionary && item.Name == dictionaryName) == 0)
            {
                // Create and add to the download queue.
                DownloadItem download = new DownloadItem(DownloadFolder, DownloadItemType.Dictionary, dictionaryName);
                download.OnSizeFetched += new EventHandler<EventArgs>(_downloadItem_OnSizeFetched);
                download.OnConnectionError += new EventHandler<EventArgs>(_downloadItem_OnConnectionError);
                lock (DownloadQueue) DownloadQueue.Add(download);

                // The entry is first stored with size 0; the real size is written once
                // OnSizeFetched fires.
                StoreDownloadQueue();
            }

            // Start downloads.
            StartDownloads();
        }

        /// <summary>
        /// Cancels a download in the queue.
        /// </summary>
        /// <param name="dictionaryName">Language name in short.</param>
        public void CancelDictionaryDownload(string dictionaryName)
        {
            DownloadItem download = DownloadQueue.FirstOrDefault(x => x.Type == DownloadItemType.Dictionary && x.Name == dictionaryName);
            if (download == null) return;
            // Only a Downloading item holds a slot, so only then is the count lowered. Its running
            // task stops at the next chunk and deletes the partial file.
            if (download.Status == DownloadItemStatus.Downloading) lock (DownloadQueue) _currentDownloads--;

            download.CancelDownload();
            lock (DownloadQueue) DownloadQueue.Remove(download);
            StoreDownloadQueue();
        }

        /// <summary>
        /// Removes an offline dictionary from application data path.
        /// </summary>
        /// <param name="dictionaryName">Language name in short.</param>
        public void RemoveOfflineDictionary(string dictionaryName)
        {
            if (!OfflineContentHelper.IsValidDictionary(dictionaryName)) return;

            try
            {
                _service.UnmapPredictions();

                string dictionaryFolder = Path.Combine(DictionariesFolder, dictionaryName);

                // Delete the dictionary folder.
                if (Directory.Exists(dictionaryFolder)) Directory.Delete(dictionaryFolder, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception while removing dictionary: " + ex.Message);
            }
            // Refreshing outside the try keeps the list in step with the disk even when the delete
            // failed.
            GetOfflineDictionaries(); // Refresh list of offline dictionaries.
        }

        /// <summary>
        /// Add a voice download in to the queue. And starts the download if possible.
        /// </summary>
        /// <param name="voiceName">Language ShortName.</param>
        public void AddVoiceDownload(string voiceName)
        {
            if (!OfflineContentHelper.IsValidVoice(voiceName)) return;

            #region Check if the voice has already been downloaded.
            if (_offlineVoices.Contains(voiceName))
            {
                return;
            }
            #endregion

            //Checks if the item is not already queued.
            if (DownloadQueue.Count(item => item.Type == DownloadItemType.Voice && item.Name == voiceName) == 0)
            {
                // Create and add to the download queue.
                DownloadItem download = new DownloadItem(DownloadFolder, DownloadItemType.Voice, voiceName);
                download.OnSizeFetched += new EventHandler<EventArgs>(_downloadItem_OnSizeFetched);
                download.OnConnectionError += new EventHandler<EventArgs>(_downloadItem_OnConnectionError);
                lock (DownloadQueue) DownloadQueue.Add(download);

                StoreDownloadQueue();
            }

            // Start downloads.
            StartDownloads();
        }

        /// <summary>
        /// Cancels and removes a voice download from the queue.
        /// </summary>
        /// <param name="voiceName">Language ShortName.</param>
        public void CancelVoiceDownload(string voiceName)
        {
            DownloadItem download = DownloadQueue.FirstOrDefault(x => x.Type == DownloadItemType.Voice && x.Name == voiceName);
            if (download == null) return;

            if (download.Status == DownloadItemStatus.Downloading) lock (DownloadQueue) _currentDownloads--;

            download.CancelDownload();
            lock (DownloadQueue) DownloadQueue.Remove(download);

            StoreDownloadQueue();
        }

        /// <summary>
        /// Removes a voice from application data path.
        /// </summary>
        /// <param name="voiceName">Language ShortName.</param>
        public void RemoveOfflineVoice(string voiceName)
        {
            if (!OfflineContentHelper.IsValidVoice(voiceName)) return;

            try
            {
                string voiceFolder = Path.Combine(VoicesFolder, voiceName);

                // Delete the voice folder.
                if (Directory.Exists(voiceFolder)) Directory.Delete(voiceFolder, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception while removing voice: " + ex.Message);
            }
            GetOfflineVoices(); // Refresh list of offline voices.
        }

        /// <summary>
        /// Loads the download queue from the queue file.
        /// </summary>
        private void GetDownloadQueue()
        {
            // The Read loop runs until the whole file is in the buffer, since one Read call may
            // return fewer bytes than asked.
            byte[] bytes = new byte[_downloadQueueFile.Length];
            int numBytesToRead = 0;
            int numBytesRead = 0;

            _downloadQueueFile.Seek(0, SeekOrigin.Begin);

            //Reads the whole file.
            while ((numBytesToRead = _downloadQueueFile.Read(bytes, numBytesRead, (int)_downloadQueueFile.Length - numBytesRead)) > 0)
            {
                numBytesRead += numBytesToRead;
            }

            //Decodes the data in to a string.
            string input = Encoding.UTF8.GetString(bytes);

            string[] fields;
            DownloadItemType type;
            long size;
            DownloadItem downloadItem;
            // Lines are written with Environment.NewLine but split here on '\n', so a size field
            // can end in '\r'. long.TryParse with its default integer style allows trailing white
            // space, so "voice;en-GB;5242880\r" still parses to 5242880.
            foreach (string item in input.Split('\n'))
            {
                fields = item.Split(';');
                // Blank lines have fewer than three fields and are skipped, including the single
                // empty string from an empty file. A line whose size does not parse is skipped as
                // well.
                if (fields.Length == 3)
                {
                    // Any type other than "dictionary" is read as a voice.
                    type = (fields[0] == "dictionary" ? DownloadItemType.Dictionary : DownloadItemType.Voice);
                    size = 0;

                    if (long.TryParse(fields[2], out size))
                    {
                        // A stored size skips the HEAD request, so the size events are only wired
                        // for items that must fetch it again.
                        if (size > 0) downloadItem = new DownloadItem(DownloadFolder, type, fields[1], size);
                        else
                        {
                            downloadItem = new DownloadItem(DownloadFolder, type, fields[1]);
                            downloadItem.OnSizeFetched += new EventHandler<EventArgs>(_downloadItem_OnSizeFetched);
                            downloadItem.OnConnectionError += new EventHandler<EventArgs>(_downloadItem_OnConnectionError);
                        }
                        lock (DownloadQueue) DownloadQueue.Add(downloadItem);
                    }
                }
            }
        }

        /// <summary>
        /// Saves the download queue to the queue file.
        /// </summary>
        private bool StoreDownloadQueue()
        {
            lock (DownloadQueue)
            {
                string output = "";
                foreach (DownloadItem item in DownloadQueue)
                {
                    if (output != "") output += Environment.NewLine;
                    output += (item.Type == DownloadItemType.Dictionary ? "dictionary" : "voice") + ";" + item.Name + ";" + item.Size;
                }

                byte[] info = Encoding.UTF8.GetBytes(output);
                _downloadQueueFile.Seek(0, SeekOrigin.Begin);
                _downloadQueueFile.Write(info, 0, info.Length);
                // Truncating after the write drops stale bytes when the new text is shorter. If 60 old
                // bytes are overwritten by 40, no 20-byte tail is left for the next load to parse.
                _downloadQueueFile.SetLength(info.Length);

                return true;
            }
        }

        /// <summary>
        /// Start downloads the content which has not yet been downloaded.
        /// </summary>
        public void StartDownloads()
        {
            lock (DownloadQueue)
            {
                // Each started download holds one of _maxConcurrentDownloads slots until OnDownloaded
                // or OnDownloadError frees it. With a limit of 4 and six pending items, four start,
                // the loop breaks, and the rest start as slots free up.
                if (_currentDownloads >= _maxConcurrentDownloads) return;

                foreach (DownloadItem item in DownloadQueue)
                {
                    // Items that are Downloading, Unzipping, Cancelled or Error are passed over.
                    if (item.Status == DownloadItemStatus.Pending)
                    {
                        // An item that failed before is started again: its handlers are taken off
                        // first, so each event reaches them once.
                        item.OnDownloadError -= new EventHandler<EventArgs>(_downloadItem_OnDownloadError);
                        item.OnChunkDownloaded -= new EventHandler<EventArgs>(_downloadItem_OnChunkDownloaded);
                        item.OnDownloaded -= new EventHandler<EventArgs>(_downloadItem_OnDownloaded);
                        item.OnDownloadError += new EventHandler<EventArgs>(_downloadItem_OnDownloadError);
                        item.OnChunkDownloaded += new EventHandler<EventArgs>(_downloadItem_OnChunkDownloaded);
                        item.OnDownloaded += new EventHandler<EventArgs>(_downloadItem_OnDownloaded);
                        item.StartDownload();
                        _currentDownloads++;
                    }
                    else if (item.Status == DownloadItemStatus.Downloaded)
                    {
                        item.OnUnzipped += new EventHandler<EventArgs>(_downloadItem_OnUnzipped);
                        // An item whose local file already matches its size skips downloading and is
                        // only unzipped; unzipping takes no slot.
                        item.Unzip(item.Type == DownloadItemType.Dictionary ? DictionariesFolder : VoicesFolder);
                    }

                    if (_currentDownloads >= _maxConcurrentDownloads) break;
                }
            }
        }

        /// <summary>
        /// Responds when the size of a download has been fetched.
        /// </summary>
        /// <param name="sender">Sender file.</param>
        private void _downloadItem_OnSizeFetched(object sender, EventArgs e)
        {
            // Storing the fetched size lets the next load build the item without a HEAD request
            // and mark it Downloaded if the file on disk is complete.
            StoreDownloadQueue();

            //Notifies the listeners.
            TriggerOfflineContentUpdated();
        }

        /// <summary>
        /// Responds when the connection fails.
        /// </summary>
        /// <param name="sender">Sender file.</param>
        private void _downloadItem_OnConnectionError(object sender, EventArgs e)
        {
            //Notifies the listeners.
            TriggerConnectionError();
        }

        /// <summary>
        /// Responds when a download fails.
        /// </summary>
        /// <param name="sender">Sender file.</param>
        private void _downloadItem_OnDownloadError(object sender, EventArgs e)
        {
            // Frees the failed item's slot before looking for the next pending item.
            lock (DownloadQueue) _currentDownloads--;
            StartDownloads();
        }

        /// <summary>
        /// Responds when chunk has been downloaded.
        /// </summary>
        /// <param name="sender">Sender file.</param>
        private void _downloadItem_OnChunkDownloaded(object sender, EventArgs e)
        {
            TriggerOfflineContentUpdated();
        }

        /// <summary>
        /// Responds when a file is completed downloaded.
        /// </summary>
        /// <param name="sender">Sender file.</param>
        private void _downloadItem_OnDownloaded(object sender, EventArgs e)
        {
            // The slot is freed before StartDownloads so a waiting item can take it; unzipping
            // runs on its own task.
            lock (DownloadQueue) _currentDownloads--;

            DownloadItem item = (DownloadItem)sender;
            item.OnUnzipped += new EventHandler<EventArgs>(_downloadItem_OnUnzipped);
            item.Unzip(item.Type == DownloadItemType.Dictionary ? DictionariesFolder : VoicesFolder);

            StartDownloads();
            TriggerOfflineContentUpdated();
        }

        /// <summary>
        /// When the unzipping of a file is done.
        /// </summary>
        /// <param name="sender">Sender file (need a cast to type item)</param>
        private void _downloadItem_OnUnzipped(object sender, EventArgs e)
        {
            DownloadItem item = (DownloadItem)sender;
            if (item.Type == DownloadItemType.Dictionary) GetOfflineDictionaries();
            else GetOfflineVoices();

            // The item leaves the queue only after a successful unzip. If extraction fails,
            // OnUnzipped is not raised and the item stays queued with status Error, which
            // StartDownloads skips.
            lock (DownloadQueue) DownloadQueue.Remove(item);
            StoreDownloadQueue();
            TriggerOfflineContentUpdated();
        }

        #region Events

        private static readonly object _eventOfflineContentUpdated = new object();

        public event EventHandler<EventArgs> OnOfflineContentUpdated
        {
            add { _events.AddHandler(_eventOfflineContentUpdated, value); }
            remove { _events.RemoveHandler(_eventOfflineContentUpdated, value); }
        }

        /// <summary>
        /// Triggers the event (OnOfflineContentUpdated).
        /// </summary>
        private void TriggerOfflineContentUpdated()
        {
            // Handlers receive null EventArgs. Events raised from download tasks run on a worker
            // thread, not on the thread that started the download.
            EventHandler<EventArgs> handler = (EventHandler<EventArgs>)_events[_eventOfflineContentUpdated];
            if (handler != null) handler(this, null);
        }

        #endregion

        #region Events 2

        private static readonly object _eventConnectionError = new object();

        public event EventHandler<EventArgs> OnConnectionError
        {
            add { _events.AddHandler(_eventConnectionError, value); }
            remove { _events.RemoveHandler(_eventConnectionError, value); }
        }

        /// <summary>
        /// Triggers the event (OnConnectionError).
        /// </summary>
        private void TriggerConnectionError()
        {
            EventHandler<EventArgs> handler = (EventHandler<EventArgs>)_events[_eventConnectionError];
            if (handler != null) handler(this, null);
        }

        #endregion
    }
    /// <summary>
    /// Initalizes the offline voice object class.
    /// </summary>
    public class OfflineVoice
    {
        /// <summary>
        /// Language of the voice in short.
        /// </summary>
        public string Name { get; private set; }
        public string DatFilename { get; private set; }
        public string VoxFilename { get; private set; }

        public OfflineVoice(string name, string datFilename, string voxFilename)
        {
            Name = name;
            DatFilename = datFilename;
            VoxFilename = voxFilename;
        }
    }

}
