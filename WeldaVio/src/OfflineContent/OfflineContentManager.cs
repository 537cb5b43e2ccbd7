/*
 * Keeps track of which language resources (general dictionaries, dictionaries and voices) are
 * present under a data folder, and downloads and unpacks missing ones through a persisted queue.
 * The constructor creates the folder tree, scans it once, opens the queue file, reloads the queue
 * from it, and starts a background loop that rescans every ten seconds until Close is called. Each
 * scan rebuilds one of the offline lists from folders that hold every required file and a current
 * version number, and it collects outdated ones in DeprecatedLanguages. Add calls append
 * DownloadItems to DownloadQueue, write the queue to disk and call StartDownloads. Item events
 * then move each item through downloading and unzipping to removal from the queue. DownloadQueue
 * doubles as the lock for the queue contents and for the running-download counter, and the status
 * and progress methods read it together with the offline lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using WeldaVio.Helpers;

namespace WeldaVio.OfflineContent
{
    public class OfflineContentManager
    {
        // Public Properties
        public List<DownloadItem> DownloadQueue { get; private set; }
        /// <summary>
        /// Staging folder for the queue file and for download items; the three content folders
        /// beside it are where unpacked items end up, chosen by GetFolderByDownloadItemType.
        /// </summary>
        public string DownloadFolder { get; private set; }
        public string GeneralDictionariesFolder { get; private set; }
        public string DictionariesFolder { get; private set; }
        public string VoicesFolder { get; private set; }
        /// <summary>
        /// The three offline lists are replaced, not changed in place, on each scan, so a reader
        /// holding an old list reference keeps seeing the earlier result.
        /// </summary>
        public List<string> OfflineGeneralDictionaries { get; private set; } = new List<string>();
        public List<string> OfflineDictionaries { get; private set; } = new List<string>();
        public List<string> OfflineVoices { get; private set; } = new List<string>();
        /// <summary>
        /// Filled during UpdateOfflineContent with folder names of outdated dictionaries and
        /// locales of outdated voices; it is cleared at the start of every full scan, so it only
        /// reflects the latest one.
        /// </summary>
        public List<string> DeprecatedLanguages { get; private set; } = new List<string>();

        // Private Fields
        private WeldaVioService _service;
        /// <summary>
        /// Set only by Close; the background loop checks it once per pass, so it can keep running
        /// for up to one more ten-second sleep after Close.
        /// </summary>
        private bool _shuttingDown = false;
        private string _downloadQueueFilename = "Queue.csv";
        /// <summary>
        /// Opened once in the constructor with read/write access and kept open, so every
        /// StoreDownloadQueue rewrites the same stream from the start.
        /// </summary>
        private FileStream _downloadQueueFile;
        /// <summary>
        /// Upper bound on items in Downloading state that StartDownloads will start; items waiting
        /// to unzip do not count against it.
        /// </summary>
        private int _maxConcurrentDownloads = 4;
        /// <summary>
        /// Running-download counter, changed only under lock on DownloadQueue: incremented in
        /// StartDownloads, decremented on download error, completion or cancel of a downloading
        /// item.
        /// </summary>
        private int _currentDownloads = 0;
        /// <summary>
        /// Holds the handlers of both public events, keyed by the two static key objects at the end
        /// of the class.
        /// </summary>
        private EventHandlerList _events = new EventHandlerList();

        #region Constructor

        // Constructor
        public OfflineContentManager(WeldaVioService service, string weldaVioDataFolder)
        {
            // Every folder path is derived from the one data folder given here; nothing else in
            // the class changes them afterwards.
            _service = service;
            DownloadFolder = Path.Combine(weldaVioDataFolder, "Download");
            GeneralDictionariesFolder = Path.Combine(weldaVioDataFolder, "GeneralDictionaries");
            DictionariesFolder = Path.Combine(weldaVioDataFolder, "Dictionaries");
            VoicesFolder = Path.Combine(weldaVioDataFolder, "Voices");

            // check folders
            if (!CheckFolders())
                return;

            // update offline lists
            UpdateOfflineContent();

            // try opening the download queue file
            try
            {
                // If the folder check or this open fails, the constructor returns early: no queue
                // is loaded and no background scan is started.
                _downloadQueueFile = File.Open(Path.Combine(DownloadFolder, _downloadQueueFilename), FileMode.OpenOrCreate, FileAccess.ReadWrite);
            }

            catch (Exception ex)
            {
                Logger.Log("Error creating download queue file: " + ex.Message);
                return;
            }

            // The queue is read only after the offline scan, so items for content already present
            // are still reloaded as written in the file.
            DownloadQueue = new List<DownloadItem>();
            GetDownloadQueue();

            // start worker task
            Task.Factory.StartNew(() =>
            {
                // Background rescans pick up folders added or removed outside this class and raise
                // OnOfflineContentUpdated when a list changes.
                while (!_shuttingDown)
                {
                    UpdateOfflineContent();
                    System.Threading.Thread.Sleep(10000);
                }
            }, TaskCreationOptions.LongRunning);
        }

        // Checks if all neccessary folders are available, creates them otherwise
        private bool CheckFolders()
        {
            try
            {
                if (!Directory.Exists(DownloadFolder))
                    Directory.CreateDirectory(DownloadFolder);

                if (!Directory.Exists(GeneralDictionariesFolder))
                    Directory.CreateDirectory(GeneralDictionariesFolder);

                if (!Directory.Exists(DictionariesFolder))
                    Directory.CreateDirectory(DictionariesFolder);

                if (!Directory.Exists(VoicesFolder))
                    Directory.CreateDirectory(VoicesFolder);

                // Returns true only when all four folders exist or were created; any IO failure is
                // logged and reported as false.
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log("Error checking folders in OfflineContentManager: " + ex.Message);
                return false;
            }
        }

        #endregion

        #region Language Availability

        /// <summary>
        /// Maps each supported locale to its voice names; it is the source for locale checks, for
        /// finding which voices belong to a locale, for the reverse lookup that marks a voice's
        /// locale deprecated, and for combining component states in GetLanguageStatus.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<string, List<string>> Languages = new System.Collections.Generic.Dictionary<string, List<string>>()
        {
            { "cy-WA", new List<string>() { "cy_gwyneth"} },
            { "da-DK", new List<string>() { "da_mads", "da_naja"} },
            { "de-DE", new List<string>() { "de_hans" ,"de_marlene"} },
            { "en-AU", new List<string>() { "en_au_nicole" ,"en_au_russell"} },
            { "en-GB", new List<string>() { "en_gb_amy" , "en_gb_brian" , "en_gb_emma" } },
            { "en-US", new List<string>() { "en_us_joey" , "en_us_salli" } },
            { "en-WA", new List<string>() { "en_wls_geraint" } },
            { "es-ES", new List<string>() { "es_conchita" , "es_enrique" } },
            { "es-US", new List<string>() { "es_us_miguel" , "es_us_penelope" } },
            { "fr-FR", new List<string>() { "fr_celine" , "fr_mathieu" } },
            { "fr-CA", new List<string>() { "fr_ca_chantal" } },
            { "it-IT", new List<string>() { "it_carla" , "it_giorgio" } },
            { "nb-NO", new List<string>() { "nb_no_liv" } },
            { "nl-NL", new List<string>() { "nl_lotte" , "nl_ruben" } },
            { "sv-SE", new List<string>() { "sv_se_astrid" } }
        };

        /// <summary>
        /// Returns the shared list stored in Languages, not a copy, for a known locale, and a new
        /// empty list for an unknown or null one.
        /// </summary>
        public static List<string> GetVoicesByLocale(string locale)
        {
            List<string> langList;
            // A null locale is looked up as an empty string, which is not a key, so TryGetValue
            // cannot throw here.
            if (Languages.TryGetValue(locale ?? "", out langList))
                return langList;
            else
                return new List<string>();
        }

        /// <summary>
        /// A null locale is checked as an empty string, so the result is false rather than an
        /// exception.
        /// </summary>
        public static bool IsValidLanguage(string locale)
        {
            return Languages.ContainsKey(locale ?? "");
        }

        #endregion

        #region Calculation of the download/offline folder

        /// <summary>
        /// Maps an item type to the folder its archive is unpacked into; used by StartDownloads and
        /// the download-completed handler before calling Unzip.
        /// </summary>
        private string GetFolderByDownloadItemType(DownloadItemType type)
        {
            if (type == DownloadItemType.GeneralDictionary)
                return GeneralDictionariesFolder;
            else if (type == DownloadItemType.Dictionary)
                return DictionariesFolder;
            else if (type == DownloadItemType.Voice)
                return VoicesFolder;
            else
                throw new ArgumentException(string.Format("Unknown {0} '{1}'", typeof(DownloadItemType).Name, type.ToString()));
        }

        #endregion

        #region Finding offline dictionaries and voices

        // Checks the offline dictionaries and voices
        public void UpdateOfflineContent()
        {
            // Clearing first and then running the three scans rebuilds the deprecated list from
            // scratch; the voice scan relies on this order, since it checks the list to avoid
            // adding a locale twice.
            DeprecatedLanguages.Clear();
            GetOfflineGeneralDictionaries();
            GetOfflineDictionaries();
            GetOfflineVoices();
        }

        // Lists all offline general dictionary folders in the folder and checks if all neccessary files are there
        private void GetOfflineGeneralDictionaries()
        {
            // A missing folder leaves the current list and event state unchanged instead of
            // reporting every dictionary as removed.
            if (!Directory.Exists(GeneralDictionariesFolder))
                return;

            var newOfflineGeneralDictionaries = new List<string>();

            // Get all offline GeneralDictionaries
            var folders = Directory.GetDirectories(GeneralDictionariesFolder);

            foreach (var folder in folders)
            {
                var folderName = Path.GetFileName(folder);
                var subfolder = Path.Combine(GeneralDictionariesFolder, folderName);

                // Check if it is a valid GeneralDictionary folder
                if (!OfflineContentHelper.IsValidGeneralDictionary(folderName))
                    continue;

                // A folder missing any of the three files is skipped without being marked
                // deprecated, so a partly unpacked pack is neither listed nor deleted.
                if (!(File.Exists(Path.Combine(subfolder, "index.db")) &&
                      File.Exists(Path.Combine(subfolder, "dictionary.dat")) &&
                      File.Exists(Path.Combine(subfolder, "version.txt"))))
                    continue;

                // An empty or non-numeric version.txt, as while the pack is being unpacked, leaves
                // the folder out of this scan.
                int version;
                if (!int.TryParse(File.ReadAllText(Path.Combine(subfolder, "version.txt")).Trim(), out version))
                    continue;
                // A version below the required GeneralDictionaryVersion puts the folder name into
                // DeprecatedLanguages, so RemoveDeprecatedLanguages will delete it, and keeps it
                // out of the offline list.
                if (version < OfflineContentHelper.GeneralDictionaryVersion)
                {
                    DeprecatedLanguages.Add(folderName);
                    continue;
                }

                newOfflineGeneralDictionaries.Add(folderName);
            }

            // Except gives set differences, so only a change in membership raises the event: old
            // [de-DE], new [de-DE, fr-FR] gives arrived [fr-FR] and one event, while the same
            // names in another order give none.
            var arrivedGeneralDictionaries = newOfflineGeneralDictionaries.Except(OfflineGeneralDictionaries).ToList();
            var deletedGeneralDictionaries = OfflineGeneralDictionaries.Except(newOfflineGeneralDictionaries).ToList();
            // Assigning the new list before raising the event lets handlers read the updated list.
            OfflineGeneralDictionaries = newOfflineGeneralDictionaries;
            if (arrivedGeneralDictionaries.Count > 0 || deletedGeneralDictionaries.Count > 0)
                TriggerOfflineContentUpdated();
        }

        // Lists all offline dictionary folders in the folder and checks if all neccessary files are there
        private void GetOfflineDictionaries()
        {
            // Same scan pattern as for general dictionaries, with a longer list of required files
            // and an extra check for the older file layout.
            if (!Directory.Exists(DictionariesFolder))
                return;

            var newOfflineDictionaries = new List<string>();

            // Get all offline dictionary files
            var folders = Directory.GetDirectories(DictionariesFolder);

            foreach (var folder in folders)
            {
                var folderName = Path.GetFileName(folder);
                var subfolder = Path.Combine(DictionariesFolder, folderName);

                // Check if it is a valid dictionary folder
                if (!OfflineContentHelper.IsValidDictionary(folderName))
                    continue;

                // check if it is a deprecated dictionary
                if (File.Exists(Path.Combine(subfolder, folderName + "_unigrams.dat")))
                {
                    // A file named after the folder with the _unigrams.dat suffix marks the older
                    // dictionary layout, so the folder is reported deprecated before the required
                    // files are even checked.
                    DeprecatedLanguages.Add(folderName);
                    continue;
                }

                // All eight files must exist; otherwise the folder is skipped without being marked
                // deprecated, as happens while it is still being unpacked.
                if (!(File.Exists(Path.Combine(subfolder, "1grams.dat")) &&
                      File.Exists(Path.Combine(subfolder, "2grams.dat")) &&
                      File.Exists(Path.Combine(subfolder, "3grams.dat")) &&
                      File.Exists(Path.Combine(subfolder, "abbreviations.txt")) &&
                      File.Exists(Path.Combine(subfolder, "constants.dat")) &&
                      File.Exists(Path.Combine(subfolder, "dictionary.dat")) &&
                      File.Exists(Path.Combine(subfolder, "lower-dictionary.dat")) &&
                      File.Exists(Path.Combine(subfolder, "version.txt"))))
                    continue;

                int version;
                if (!int.TryParse(File.ReadAllText(Path.Combine(subfolder, "version.txt")).Trim(), out version))
                    continue;
                // An older version number marks the folder deprecated; a missing or unparsable
                // number leaves it out of both lists.
                if (version < OfflineContentHelper.DictionaryVersion)
                {
                    DeprecatedLanguages.Add(folderName);
                    continue;
                }

                newOfflineDictionaries.Add(folderName);
            }

            // Only a change in membership raises OnOfflineContentUpdated, as in the general
            // dictionary scan.
            var arrivedDictionaries = newOfflineDictionaries.Except(OfflineDictionaries).ToList();
            var deletedDictionaries = OfflineDictionaries.Except(newOfflineDictionaries).ToList();
            OfflineDictionaries = newOfflineDictionaries;
            if (arrivedDictionaries.Count > 0 || deletedDictionaries.Count > 0)
                TriggerOfflineContentUpdated();
        }

        // Lists all offline voice folders in the folder and checks if all neccessary files are there
        private void GetOfflineVoices()
        {
            // Unlike the dictionary scans, a voice is checked by three file names derived from its
            // folder name, with the DLL under an x86-win subfolder.
            if (!Directory.Exists(VoicesFolder))
                return;

            var newOfflineVoices = new List<string>();

            // Get all offline voice files
            var folders = Directory.GetDirectories(VoicesFolder);

            foreach (var folder in folders)
            {
                var folderName = Path.GetFileName(folder);

                // Check if it is a valid voice folder
                if (!OfflineContentHelper.IsValidVoice(folderName))
                    continue;

                var subfolder = Path.Combine(VoicesFolder, folderName);
                // Version checking only happens after all three files are present, so an
                // incomplete voice folder is neither listed nor marked deprecated.
                if (File.Exists(Path.Combine(subfolder, OfflineContentHelper.GetVoiceLangFilename(folderName))) &&
                    File.Exists(Path.Combine(subfolder, OfflineContentHelper.GetVoiceVoxFilename(folderName))) &&
                    File.Exists(Path.Combine(subfolder, "x86-win", OfflineContentHelper.GetVoiceDllFilename(folderName))))
                {
                    var versionFile = Path.Combine(subfolder, "version.txt");
                    // A voice with a missing, unreadable or too-old version.txt marks its whole
                    // locale deprecated, not the voice name. The Contains check keeps the locale
                    // from being added twice.
                    int version;
                    if (File.Exists(versionFile) && int.TryParse(File.ReadAllText(versionFile).Trim(), out version) && version >= OfflineContentHelper.VoiceVersion)
                    {
                        newOfflineVoices.Add(folderName);
                    }
                    else
                    {
                        // FirstOrDefault on a dictionary yields a default pair with a null Key
                        // when no locale lists this voice, which the null check below covers.
                        var locale = Languages.Where(x => x.Value.Contains(folderName)).FirstOrDefault().Key;
                        if (locale != null && !DeprecatedLanguages.Contains(locale))
                            DeprecatedLanguages.Add(locale);
                    }
                }
            }

            var arrivedVoices = newOfflineVoices.Except(OfflineVoices).ToList();
            var deletedVoices = OfflineVoices.Except(newOfflineVoices).ToList();
            OfflineVoices = newOfflineVoices;
            if (arrivedVoices.Count > 0 || deletedVoices.Count > 0)
                TriggerOfflineContentUpdated();
        }


        #endregion

        #region Removing deprecated languages

        // Removes the deprecated languages
        public void RemoveDeprecatedLanguages()
        {
            // The list is copied first because the final UpdateOfflineContent clears and refills
            // DeprecatedLanguages.
            var deprecatedLocales = DeprecatedLanguages.ToArray();

            foreach (var locale in deprecatedLocales)
            {
                try
                {
                    var generalDictionariespath = Path.Combine(GeneralDictionariesFolder, locale);
                    if (Directory.Exists(generalDictionariespath))
                        Directory.Delete(generalDictionariespath, true);

                    // The NLP manager is uninitialized before the dictionary folder is deleted;
                    // this call runs once per deprecated entry, even when no dictionary folder
                    // exists for it.
                    _service.UninitializeNlpManager();

                    var dictionariesPath = Path.Combine(DictionariesFolder, locale);
                    if (Directory.Exists(dictionariesPath))
                        Directory.Delete(dictionariesPath, true);

                    // All voices of the locale are deleted, not only outdated ones; an entry that
                    // is not a locale key finds no voices here.
                    var voices = GetVoicesByLocale(locale);

                    foreach (var voice in voices)
                    {
                        var voicesPath = Path.Combine(VoicesFolder, voice);
                        if (Directory.Exists(voicesPath))
                            Directory.Delete(voicesPath, true);
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one entry is written out and the loop moves on, so the
                    // remaining deprecated entries are still removed.
                    Console.WriteLine("Exception while removing langage: " + ex.Message);
                }
            }

            // The rescan rebuilds the offline lists and DeprecatedLanguages from what is left on
            // disk.
            UpdateOfflineContent();
        }

        #endregion

        #region Add/Cancel/Remove GeneralDictionary download

        /// <summary>
        /// Returns at once for an invalid name or one already offline; a name already queued is not
        /// added twice, but StartDownloads still runs so a waiting item can begin.
        /// </summary>
        public void AddGeneralDictionaryDownload(string generalDictionaryName)
        {
            // Check if generalDictionaryName is valid
            if (!OfflineContentHelper.IsValidGeneralDictionary(generalDictionaryName))
                return;

            // Check if generalDictionaryName is already downloaded
            if (OfflineGeneralDictionaries.Contains(generalDictionaryName))
                return;

            // Check if generalDictionaryName is already queued
            if (DownloadQueue.Count(item => item.Type == DownloadItemType.GeneralDictionary && item.Name == generalDictionaryName) == 0)
            {
                // Create new download item and add it 
                var item = new DownloadItem(DownloadFolder, DownloadItemType.GeneralDictionary, generalDictionaryName, true);
                // Size and connection handlers are attached when the item is created, because new
                // items are built without a known size.
                item.OnSizeFetched += _downloadItem_OnSizeFetched;
                item.OnConnectionError += _downloadItem_OnConnectionError;
                // The write is locked, but the Count check above runs unlocked, so two concurrent
                // calls for the same name could both pass it.
                lock (DownloadQueue) DownloadQueue.Add(item);
                StoreDownloadQueue();
            }

            // Starts this item if a slot is free; otherwise it waits for a running download to
            // finish or fail.
            StartDownloads();
        }

        /// <summary>
        /// Cancels and forgets the first queued general dictionary with this name; it does nothing
        /// when none is queued.
        /// </summary>
        public void CancelGeneralDictionaryDownload(string generalDictionaryName)
        {
            var item = DownloadQueue.FirstOrDefault(x => x.Type == DownloadItemType.GeneralDictionary && x.Name == generalDictionaryName);
            if (item != null)
            {
                // Only a Downloading item holds a slot, so only then is the counter reduced; no
                // new download starts here, and the freed slot is filled on the next
                // StartDownloads call.
                if (item.Status == DownloadItemStatus.Downloading)
                    lock (DownloadQueue) _currentDownloads--;

                item.CancelDownload();
                // Removal is written to the queue file at once, so a cancelled item is not
                // reloaded on the next start.
                lock (DownloadQueue) DownloadQueue.Remove(item);
                StoreDownloadQueue();
            }
        }

        /// <summary>
        /// Deletes the folder if it exists, then rescans general dictionaries, which raises
        /// OnOfflineContentUpdated when the name drops out of the list.
        /// </summary>
        public void RemoveOfflineGeneralDictionary(string generalDictionaryName)
        {
            // Check if generalDictionaryName is valid
            if (!OfflineContentHelper.IsValidDictionary(generalDictionaryName))
                return;

            // Remove generalDictionary
            try
            {
                var path = Path.Combine(GeneralDictionariesFolder, generalDictionaryName);

                if (Directory.Exists(path))
                    Directory.Delete(path, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception while removing dictionary: " + ex.Message);
            }

            // The rescan runs even when the deletion failed, so the list reflects what is actually
            // on disk.
            GetOfflineGeneralDictionaries();
        }

        #endregion

        #region Add/Cancel/Remove dictionary download

        /// <summary>
        /// Same flow as AddGeneralDictionaryDownload for the dictionary type.
        /// </summary>
        public void AddDictionaryDownload(string dictionaryName)
        {
            // Check if dictionaryName is valid
            if (!OfflineContentHelper.IsValidDictionary(dictionaryName))
                return;

            // Check if dictionaryName is already downloaded
            if (OfflineDictionaries.Contains(dictionaryName))
                return;

            // Check if dictionaryName is already queued
            if (DownloadQueue.Count(item => item.Type == DownloadItemType.Dictionary && item.Name == dictionaryName) == 0)
            {
                // Create new download item and add it 
                var item = new DownloadItem(DownloadFolder, DownloadItemType.Dictionary, dictionaryName, true);
                item.OnSizeFetched += _downloadItem_OnSizeFetched;
                item.OnConnectionError += _downloadItem_OnConnectionError;
                lock (DownloadQueue) DownloadQueue.Add(item);
                StoreDownloadQueue();
            }

            // Called even when the dictionary was already queued, so a waiting item can be
            // started.
            StartDownloads();
        }

        /// <summary>
        /// Same flow as CancelGeneralDictionaryDownload for the dictionary type.
        /// </summary>
        public void CancelDictionaryDownload(string dictionaryName)
        {
            var item = DownloadQueue.FirstOrDefault(x => x.Type == DownloadItemType.Dictionary && x.Name == dictionaryName);
            if (item != null)
            {
                // The slot counter is reduced only for an item that is actively downloading.
                if (item.Status == DownloadItemStatus.Downloading)
                    lock (DownloadQueue) _currentDownloads--;

                item.CancelDownload();
                lock (DownloadQueue) DownloadQueue.Remove(item);
                StoreDownloadQueue();
            }
        }

        public void RemoveOfflineDictionary(string dictionaryName)
        {
            // Check if dictionaryName is valid
            if (!OfflineContentHelper.IsValidDictionary(dictionaryName))
                return;

            // Remove dictionary
            try
            {
                // The NLP manager is uninitialized before the folder is deleted; if this call
                // throws, the deletion is skipped and the exception is written out.
                _service.UninitializeNlpManager();
                var path = Path.Combine(DictionariesFolder, dictionaryName);

                if (Directory.Exists(path))
                    Directory.Delete(path, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception while removing dictionary: " + ex.Message);
            }

            // Rescanning updates OfflineDictionaries and raises the event if the dictionary is
            // gone.
            GetOfflineDictionaries();
        }
        #endregion

        #region Add/Cancel/Remove voice download

        /// <summary>
        /// Same flow as the other Add methods, for voices validated by voice name.
        /// </summary>
        public void AddVoiceDownload(string voiceName)
        {
            // Check if voiceName is valid
            if (!OfflineContentHelper.IsValidVoice(voiceName))
                return;

            // Check if voiceName is already downloaded
            if (OfflineVoices.Contains(voiceName))
                return;

            // Check if voiceName is already queued
            if (DownloadQueue.Count(item => item.Type == DownloadItemType.Voice && item.Name == voiceName) == 0)
            {
                // Create new download item and add it 
                var item = new DownloadItem(DownloadFolder, DownloadItemType.Voice, voiceName, true);
                item.OnSizeFetched += _downloadItem_OnSizeFetched;
                item.OnConnectionError += _downloadItem_OnConnectionError;
                lock (DownloadQueue) DownloadQueue.Add(item);
                StoreDownloadQueue();
            }

            // Called even when the voice was already queued, so a waiting item can be started.
            StartDownloads();
        }

        /// <summary>
        /// Same flow as the other Cancel methods for the voice type.
        /// </summary>
        public void CancelVoiceDownload(string voiceName)
        {
            var item = DownloadQueue.FirstOrDefault(x => x.Type == DownloadItemType.Voice && x.Name == voiceName);
            if (item != null)
            {
                if (item.Status == DownloadItemStatus.Downloading)
                    lock (DownloadQueue) _currentDownloads--;

                item.CancelDownload();
                lock (DownloadQueue) DownloadQueue.Remove(item);
                StoreDownloadQueue();
            }

        }

        /// <summary>
        /// Deletes one voice folder and rescans voices; unlike RemoveOfflineDictionary it does not
        /// touch the NLP manager.
        /// </summary>
        public void RemoveOfflineVoice(string voiceName)
        {
            // Check if voiceName is valid
            if (!OfflineContentHelper.IsValidVoice(voiceName))
                return;

            // Remove voice
            try
            {
                var path = Path.Combine(VoicesFolder, voiceName);

                if (Directory.Exists(path))
                    Directory.Delete(path, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception while removing voice: " + ex.Message);
            }

            // The rescan runs whether or not deletion succeeded.
            GetOfflineVoices();
        }

        #endregion

        #region Support of the download queue

        // Reads the download queue from the CSV file
        private void GetDownloadQueue()
        {
            // The buffer is sized to the whole file, and the loop keeps reading until Read returns
            // 0, because a single Read may return fewer bytes than asked for.
            var bytes = new byte[_downloadQueueFile.Length];

            int readBytes = 0;
            int offset = 0;
            _downloadQueueFile.Seek(0, SeekOrigin.Begin);
            while((readBytes = _downloadQueueFile.Read(bytes, offset, (int)_downloadQueueFile.Length - offset)) > 0)
                offset += readBytes;

            var str = System.Text.Encoding.UTF8.GetString(bytes);

            // Lines are split on '\n' alone; a trailing '\r' left by a Windows newline is accepted
            // by long.TryParse, whose default style allows trailing white space.
            var lines = str.Split('\n');
            foreach (var l in lines)
            {
                // Each valid line has the form Type;Name;Size, for example
                // "Voice;de_hans;1048576"; lines with another field count, an unknown type or a
                // non-numeric size are skipped.
                var entries = l.Split(';');
                DownloadItemType type;
                if (entries.Length == 3 &&
                    Enum.TryParse<DownloadItemType>(entries[0], out type))
                {
                    long size = 0;
                    if (long.TryParse(entries[2], out size))
                    {
                        DownloadItem item;
                        // A positive size from an earlier run is passed to the constructor, and no
                        // size or connection handlers are attached; a size of 0 means it was never
                        // fetched, so the item is created as new, with those handlers.
                        if (size > 0)
                        {
                            item = new DownloadItem(DownloadFolder, type, entries[1], size);
                        }
                        else                        
                        {
                            // Download and unzip handlers are not attached here; StartDownloads
                            // attaches them when it starts or unzips the item.
                            item = new DownloadItem(DownloadFolder, type, entries[1], true);
                            item.OnSizeFetched += _downloadItem_OnSizeFetched;
                            item.OnConnectionError += _downloadItem_OnConnectionError;
                        }
                        lock (DownloadQueue) DownloadQueue.Add(item);
                    }
                }
            }
        }

        // Writes the current download queue in the queue file
        private bool StoreDownloadQueue()
        {
            // The whole rewrite happens under the queue lock, so the file always matches one
            // consistent state of the queue.
            lock (DownloadQueue)
            {
                var fileContent = "";

                foreach (var item in DownloadQueue)
                {
                    if (fileContent != "")
                        fileContent += Environment.NewLine;
                    // Entries are joined with Environment.NewLine and carry the current Size, 0
                    // until fetched, which GetDownloadQueue uses on reload to decide how to
                    // rebuild each item.
                    fileContent += item.Type.ToString() + ";" + item.Name + ";" + item.Size;
                }

                var bytes = System.Text.Encoding.UTF8.GetBytes(fileContent);
                _downloadQueueFile.Seek(0, SeekOrigin.Begin);
                _downloadQueueFile.Write(bytes, 0, bytes.Length);
                // Cutting the file to the new length drops stale bytes: after a 40-byte file is
                // rewritten with 25 bytes, the last 15 old bytes would otherwise stay and be read
                // back as a broken line.
                _downloadQueueFile.SetLength(bytes.Length);

                return true;
            }
        }

        #endregion

        #region Downloading worker

        /// <summary>
        /// Fills free download slots from the queue, in queue order, and starts unzipping items
        /// that are already downloaded; it is called after each add, download error and completed
        /// download.
        /// </summary>
        public void StartDownloads()
        {
            lock (DownloadQueue)
            {
                // With max 4 and 4 running, nothing happens, not even unzipping of downloaded
                // items.
                if (_currentDownloads >= _maxConcurrentDownloads)
                    return;

                // Begin downloads
                foreach (var item in DownloadQueue)
                {
                    if (item.Status == DownloadItemStatus.NotStarted)
                    {
                        // An item that failed before is started again: its handlers are taken off
                        // first, so each event reaches them once.
                        item.OnDownloadError -= _downloadItem_OnDownloadError;
                        item.OnChunkDownloaded -= _downloadItem_OnChunkDownloaded;
                        item.OnDownloaded -= _downloadItem_OnDownloaded;
                        item.OnDownloadError += _downloadItem_OnDownloadError;
                        item.OnChunkDownloaded += _downloadItem_OnChunkDownloaded;
                        item.OnDownloaded += _downloadItem_OnDownloaded;
                        item.StartDownload();
                        // Example: max 4, 2 running and 3 items not yet started: the first two are
                        // started, the counter reaches 4, and the loop breaks before the third.
                        _currentDownloads += 1;
                    }
                    else if (item.Status == DownloadItemStatus.Downloaded)
                    {
                        // An item already in Downloaded state, such as one reloaded from an
                        // earlier run, is unzipped straight into its content folder; this does not
                        // take a download slot.
                        item.OnUnzipped += _downloadItem_OnUnzipped;
                        item.OnUnzipError += _downloadItem_OnUnzipError;
                        var destination = GetFolderByDownloadItemType(item.Type);
                        item.Unzip(destination);
                    }

                    // The limit is checked after each item, so items later in the queue are not
                    // reached once it is hit, including downloaded ones waiting to unzip.
                    if (_currentDownloads >= _maxConcurrentDownloads)
                        break;
                }
            }
        }

        #endregion

        #region Getting the status of a language (or voice/dictionary) & download progress

        /// <summary>
        /// Status of a whole locale as combined by GetLanguageStatus; Online there means at least
        /// one component is available only online.
        /// </summary>
        public enum LanguageItemStatus
        {
            Online,
            /// <summary>
            /// NotInProgress has the same underlying value as Online, so the two compare equal and
            /// either name can be returned or tested.
            /// </summary>
            NotInProgress = Online,
            Downloading,
            Unzipping,
            Offline
        }

        public enum GeneralDictionaryItemStatus
        {
            Online,
            Downloading,
            Unzipping,
            Offline
        }

        public enum DictionaryItemStatus
        {
            Online,
            Downloading,
            Unzipping,
            Offline
        }

        public enum VoiceItemStatus
        {
            Online,
            Downloading,
            Unzipping,
            Offline
        }

        /// <summary>
        /// Combines the general dictionary, the dictionary and every voice of the locale; an
        /// unknown or null locale counts as Online.
        /// </summary>
        public LanguageItemStatus GetLanguageStatus(string locale)
        {
            if (!Languages.ContainsKey(locale ?? ""))
                return LanguageItemStatus.Online;

            var generalDictionaryStatus = GetGeneralDictionaryStatus(locale);
            var dictionaryStatus = GetDictionaryStatus(locale);
            var voiceStatus = Languages[locale].Select(voice => GetVoiceStatus(voice)).ToList();

            // Checks run in a fixed priority: any component downloading wins, then any component
            // not yet local, then any unzipping; only when all are offline is Offline returned.
            if (generalDictionaryStatus == GeneralDictionaryItemStatus.Downloading || dictionaryStatus == DictionaryItemStatus.Downloading || voiceStatus.Any(s => s == VoiceItemStatus.Downloading))
                return LanguageItemStatus.Downloading;
            // Example: dictionary Offline, general dictionary Unzipping and one voice Online gives
            // Online, because this check comes before the unzipping one.
            if (generalDictionaryStatus == GeneralDictionaryItemStatus.Online || dictionaryStatus == DictionaryItemStatus.Online || voiceStatus.Any(s => s == VoiceItemStatus.Online))
                return LanguageItemStatus.Online;
            if (generalDictionaryStatus == GeneralDictionaryItemStatus.Unzipping || dictionaryStatus == DictionaryItemStatus.Unzipping || voiceStatus.Any(s => s == VoiceItemStatus.Unzipping))
                return LanguageItemStatus.Unzipping;

            return LanguageItemStatus.Offline;
        }

        /// <summary>
        /// Precedence is Downloading, then Unzipping, then Online when not in the offline list; an
        /// invalid name and a present one both give Offline.
        /// </summary>
        public GeneralDictionaryItemStatus GetGeneralDictionaryStatus(string locale)
        {
            var status = GeneralDictionaryItemStatus.Offline;
            if (OfflineContentHelper.IsValidGeneralDictionary(locale))
            {
                // Queue entries are read without taking the lock.
                if (DownloadQueue.Any(x => x.Type == DownloadItemType.GeneralDictionary && x.Name == locale && x.Status == DownloadItemStatus.Downloading))
                    status = GeneralDictionaryItemStatus.Downloading;
                else if (DownloadQueue.Any(x => x.Type == DownloadItemType.GeneralDictionary && x.Name == locale && x.Status == DownloadItemStatus.Unzipping))
                    status = GeneralDictionaryItemStatus.Unzipping;
                else if (!OfflineGeneralDictionaries.Contains(locale))
                    status = GeneralDictionaryItemStatus.Online;
            }
            return status;
        }

        /// <summary>
        /// Same precedence as GetGeneralDictionaryStatus, checked against queued dictionary items
        /// and OfflineDictionaries.
        /// </summary>
        public DictionaryItemStatus GetDictionaryStatus(string locale)
        {
            var status = DictionaryItemStatus.Offline;
            if (OfflineContentHelper.IsValidDictionary(locale))
            {
                if (DownloadQueue.Any(x => x.Type == DownloadItemType.Dictionary && x.Name == locale && x.Status == DownloadItemStatus.Downloading))
                    status = DictionaryItemStatus.Downloading;
                else if (DownloadQueue.Any(x => x.Type == DownloadItemType.Dictionary && x.Name == locale && x.Status == DownloadItemStatus.Unzipping))
                    status = DictionaryItemStatus.Unzipping;
                else if (!OfflineDictionaries.Contains(locale))
                    status = DictionaryItemStatus.Online;                
            }
            return status;
        }

        /// <summary>
        /// Same precedence as the other item status methods, keyed by voice name instead of locale.
        /// </summary>
        public VoiceItemStatus GetVoiceStatus(string voiceName)
        {
            var status = VoiceItemStatus.Offline;
            if (OfflineContentHelper.IsValidVoice(voiceName))
            {
                if (DownloadQueue.Any(x => x.Type == DownloadItemType.Voice && x.Name == voiceName && x.Status == DownloadItemStatus.Downloading))
                    status = VoiceItemStatus.Downloading;
                else if (DownloadQueue.Any(x => x.Type == DownloadItemType.Voice && x.Name == voiceName && x.Status == DownloadItemStatus.Unzipping))
                    status = VoiceItemStatus.Unzipping;
                else if (!OfflineVoices.Contains(voiceName))
                    status = VoiceItemStatus.Online;
            }
            return status;
        }

        /// <summary>
        /// Returns -1 when the language is only online, 100 when it is unzipping or fully offline,
        /// and otherwise a percentage over every queued item of the locale.
        /// </summary>
        public double GetLanguageDownloadProgress(string locale)
        {
            var status = GetLanguageStatus(locale);

            // Language online only, so return invalid value
            if (status == LanguageItemStatus.Online)
                return -1;

            // Language is unzipping or completely downloaded, so return completely downloaded
            if (status == LanguageItemStatus.Unzipping || status == LanguageItemStatus.Offline)
                return 100;

            // Gathers the general dictionary and dictionary named after the locale, plus queued
            // voices that belong to it; the locale is known to be a key here, because unknown
            // locales already returned -1.
            var langItems = DownloadQueue.Where(d =>
                                                d.Type == DownloadItemType.GeneralDictionary && d.Name == locale ||
                                                d.Type == DownloadItemType.Dictionary && d.Name == locale ||
                                                d.Type == DownloadItemType.Voice && Languages[locale].Contains(d.Name)).ToList();
            var downloaded = langItems.Sum(d => d.Downloaded);
            var size = langItems.Sum(d => d.Size);

            // Example: items of size 100 and 300 with 50 and 150 bytes downloaded give 200 / 400 *
            // 100 = 50; while no size has been fetched yet the sum is 0 and 0 is returned instead
            // of dividing by zero.
            if (size == 0)
                return 0;
            else
                return (double)downloaded / size * 100;
        }

        #endregion

        #region Event management

        /// <summary>
        /// Only stops the background rescan loop; running downloads and the open queue file are
        /// left as they are.
        /// </summary>
        public void Close()
        {
            _shuttingDown = true;
        }

        // Download item fetched size event
        private void _downloadItem_OnSizeFetched(object sender, EventArgs e)
        {
            // Saving the queue once the size is known lets a restart rebuild the item with that
            // size instead of fetching it again.
            StoreDownloadQueue();
            TriggerOfflineContentUpdated();
        }

        // Download item connection error event
        private void _downloadItem_OnConnectionError(object sender, EventArgs e)
        {
            TriggerConnectionError();
        }

        // Download item error event
        private void _downloadItem_OnDownloadError(object sender, EventArgs e)
        {
            // The failed item's slot is released and StartDownloads is called again, which can
            // restart the same item if its status is back to NotStarted.
            lock (DownloadQueue) _currentDownloads -= 1;
            StartDownloads();
        }

        // Download item chunk downloaded event
        private void _downloadItem_OnChunkDownloaded(object sender, EventArgs e)
        {
            TriggerOfflineContentUpdated();
        }

        // Download item downloaded event
        private void _downloadItem_OnDownloaded(object sender, EventArgs e)
        {
            // The slot is released before unzipping, since unzipping does not count against the
            // download limit.
            lock (DownloadQueue) _currentDownloads -= 1;
            var item = (DownloadItem)sender;
            item.OnUnzipped += _downloadItem_OnUnzipped;
            item.OnUnzipError += _downloadItem_OnUnzipError;
            var destination = GetFolderByDownloadItemType(item.Type);
            item.Unzip(destination);
            // Filling the freed slot after starting the unzip keeps the number of parallel
            // downloads at the limit.
            StartDownloads();
            TriggerOfflineContentUpdated();
        }

        // Download item unzipped event
        private void _downloadItem_OnUnzipped(object sender, EventArgs e)
        {
            // Rescans only the content type of this item, which raises OnOfflineContentUpdated if
            // the new folder passes the file and version checks.
            var item = (DownloadItem)sender;
            if (item.Type == DownloadItemType.GeneralDictionary)
                GetOfflineGeneralDictionaries();
            else if (item.Type == DownloadItemType.Dictionary)
                GetOfflineDictionaries();
            else
                GetOfflineVoices();

            // The item leaves the queue only after a successful unzip and the rescan, and the
            // shortened queue is saved to disk right away.
            lock (DownloadQueue) DownloadQueue.Remove(item);
            StoreDownloadQueue();
        }

        // Download item unzip error event
        private void _downloadItem_OnUnzipError(object sender, EventArgs e)
        {
            // The item stays in the queue after a failed unzip; only the matching content list is
            // rescanned.
            var item = (DownloadItem)sender;
            if (item.Type == DownloadItemType.GeneralDictionary)
                GetOfflineGeneralDictionaries();
            else if (item.Type == DownloadItemType.Dictionary)
                GetOfflineDictionaries();
            else
                GetOfflineVoices();
        }

        // Trigger OfflineContentUpdated event
        private void TriggerOfflineContentUpdated()
        {
            // Handlers are called with null event arguments, on whichever thread raised the item
            // event or ran the scan.
            var handler = (EventHandler<EventArgs>)_events[_eventOfflineContentUpdated];
            if (handler != null)
                handler(this, null);
        }

        // OfflineContentUpdated event
        public event EventHandler<EventArgs> OnOfflineContentUpdated
        {
            // Handlers are stored in the shared EventHandlerList under a private key object, so
            // this event and OnConnectionError keep separate handler lists.
            add { _events.AddHandler(_eventOfflineContentUpdated, value); }
            remove { _events.RemoveHandler(_eventOfflineContentUpdated, value); }
        }
        /// <summary>
        /// Key object that identifies this event's handlers in the EventHandlerList; one per event
        /// type.
        /// </summary>
        private static readonly object _eventOfflineContentUpdated = new object();

        // Trigger ConnectionError event
        private void TriggerConnectionError()
        {
            var handler = (EventHandler<EventArgs>)_events[_eventConnectionError];
            if (handler != null)
                handler(this, null);
        }

        // ConnectionError event
        public event EventHandler<EventArgs> OnConnectionError
        {
            add { _events.AddHandler(_eventConnectionError, value); }
            remove { _events.RemoveHandler(_eventConnectionError, value); }
        }
        private static readonly object _eventConnectionError = new object();


        #endregion
    }
}
