/*
 * Defines two LINQ to SQL entity classes: AppSettings, which holds one row of emulator and app
 * preferences plus static constants, and SaveState, which holds one row per saved emulator state.
 * Every mapped property setter first compares the new value with the stored one. Only when they
 * differ does it raise PropertyChanging before the write and PropertyChanged after it, so a
 * DataContext can track edits per column and bound UI can refresh. The static constructor of
 * AppSettings fixes the app name, version string and ad identifiers before any use. The
 * Set...Defaults methods overwrite a fixed group of playback fields on an existing or new
 * instance. SaveState stores isolated-storage paths and checks on demand whether those files
 * exist.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;

using System.Data.Linq;
using System.IO.IsolatedStorage;
using System.ComponentModel;
using System.Data.Linq.Mapping;
using System.IO;

namespace vneslightmangopublic1.DB
{
    /// <summary>
    /// The table name defaults to the class name because Table has no Name. LINQ to SQL persists
    /// only members marked Column, so the static properties and constants here are process-wide
    /// values that never reach the database.
    /// </summary>
    [Table]
    public class AppSettings : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// This is a compile-time constant, so any code that branches on it is fixed at build time,
        /// and changing it means recompiling every assembly that reads it.
        /// </summary>
        public const bool Test = false;
        /// <summary>
        /// Static and unmapped; the static constructor assigns it, and the public setter lets other
        /// code replace it at run time.
        /// </summary>
        public static string AppName { get; set; }
        public static string AppVersion { get; set; }
        public const string ContactEmail = "contact@app.example";
        public const string DonationUrl = "https://www.paypal.com/cgi-bin/webscr?cmd=_donations&business=donations%40app%2eexample&lc=US&item_name=vNESLight";
        /// <summary>
        /// The static constructor combines this with VersionMajor to form AppVersion; with both at
        /// 1 the result is "1.1".
        /// </summary>
        public const int VersionMinor = 1;
        public const int VersionMajor = 1;

        /// <summary>
        /// Both start as null and are filled from the Paid pair of constants in the static
        /// constructor, so readers see the Paid identifiers unless something reassigns them.
        /// </summary>
        public static string PubcenterAppId { get; set; }
        public static string PubcenterAdUnitId { get; set; }

        public const string TempFolder = "temp";
        public const string ArchiveTempFolder = "archivetemp";
        public const string RomsFolder = "roms";
        public const string SaveFolder = "sav";
        public const string ThumbFolder = "thumb";
        /// <summary>
        /// Not returned by GetFoldersUsed, which lists only the five folder names above.
        /// </summary>
        public const string OldDBName = "nesdbv1.sdf";

        /// <summary>
        /// The presets write these into Bitrate: MangoBitrate through SetMangoDefaults, NodoBitrate
        /// through both Nodo presets.
        /// </summary>
        public const int MangoBitrate = 22050;
        public const int NodoBitrate = 8000;
        public const int WebRequestTimeout = 5000;
        
        /// <summary>
        /// There are two pairs of ad identifiers; the static constructor copies only the Paid pair
        /// into PubcenterAppId and PubcenterAdUnitId.
        /// </summary>
        public const string FreePubcenterAppId = "00000000-0000-0000-0000-000000000000";
        public const string FreePubcenterAdUnitId = "00000000";

        public const string PaidPubcenterAppId = "00000000-0000-0000-0000-000000000000";
        public const string PaidPubcenterAdUnitId = "00000000";

        public const int MaxSaveStates = 10;

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event delegate is copied into a local before the null test, so a handler removed on
        /// another thread between the test and the call cannot cause a null invocation. With no
        /// subscribers, nothing is raised.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region INotifyPropertyChanging Members

        /// <summary>
        /// LINQ to SQL subscribes to PropertyChanging on attached entities to record original
        /// values before a column changes. Every mapped setter must raise it before writing its
        /// field, or the context will not see the edit when SubmitChanges runs.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;
        /// <summary>
        /// Uses the same local-copy pattern as NotifyPropertyChanged.
        /// </summary>
        private void NotifyPropertyChanging(String propertyName)
        {
            PropertyChangingEventHandler handler = PropertyChanging;
            if (null != handler)
            {
                handler(this, new PropertyChangingEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// Runs once, before the first use of any static member or the first instance, so AppName,
        /// AppVersion and the ad identifiers are set before anything reads them. The name chosen
        /// here is paired with the Paid identifiers.
        /// </summary>
        static AppSettings()
        {
            AppName = "vNESLight Pro";
            AppVersion = String.Format("{0}.{1}", VersionMajor, VersionMinor);
            PubcenterAppId = PaidPubcenterAppId;
            PubcenterAdUnitId = PaidPubcenterAdUnitId;
        }

        /// <summary>
        /// Builds a new array on each call, in the fixed order temp, archive temp, roms, save,
        /// thumb, so callers can change or keep the result without affecting later calls.
        /// </summary>
        public static IEnumerable<string> GetFoldersUsed()
        {
            return new string[] { 
                TempFolder,
                ArchiveTempFolder,
                RomsFolder,
                SaveFolder,
                ThumbFolder
            };
        }

        /// <summary>
        /// LINQ to SQL creates instances with this public parameterless constructor when reading
        /// rows. Every field starts at its type default (false, 0, null), so a fresh instance has
        /// FirstRun false and no CurrentVersion until one is assigned.
        /// </summary>
        public AppSettings() { }
        
        /// <summary>
        /// Overwrites ten playback and list fields on an existing instance and leaves the rest
        /// unchanged: UseKeyboard, ShowFPS, HasKeyboard, UseDropbox, UseSkydrive,
        /// RecentlyPlayedList, TimeSpent, FullscreenStretch, CurrentVersion and FirstRun. Because
        /// each setter notifies only on a real change, applying this to an attached row marks only
        /// the columns that differ. Example: starting from the Mango preset, it changes
        /// AutoFrameskip, Bitrate from 22050 to 8000, PhoneGen from 2 to 1, FrameRateCap from 55 to
        /// 0, UseSound, and FrameSkipCount from 1 to 2.
        /// </summary>
        public static void SetNodoDefaults(AppSettings appSettings)
        {
            appSettings.AutoFrameskip = true;
            appSettings.Bitrate = NodoBitrate;
            appSettings.PhoneGen = 1;
            appSettings.FrameRateCap = 0;
            appSettings.EnableFPSHack = false;
            appSettings.UseSound = false;
            appSettings.FrameSkipCount = 2;
            appSettings.PALMode = false;
            appSettings.UseJumplistGroups = true;
            appSettings.UseJumplistStickyHeader = true;
        }

        /// <summary>
        /// Sets the same ten fields as SetNodoDefaults and differs only in three: FrameRateCap 20
        /// instead of 0, UseSound true instead of false, and FrameSkipCount 4 instead of 2. No
        /// method in this class builds a new instance from this preset.
        /// </summary>
        public static void SetNodoSoundDefaults(AppSettings appSettings)
        {
            appSettings.AutoFrameskip = true;
            appSettings.Bitrate = NodoBitrate;
            appSettings.PhoneGen = 1;
            appSettings.FrameRateCap = 20;
            appSettings.EnableFPSHack = false;
            appSettings.UseSound = true;
            appSettings.FrameSkipCount = 4;
            appSettings.PALMode = false;
            appSettings.UseJumplistGroups = true;
            appSettings.UseJumplistStickyHeader = true;
        }

        /// <summary>
        /// Sets the same ten fields with the Mango values: automatic frame skipping off with
        /// FrameSkipCount 1, Bitrate 22050, PhoneGen 2 and FrameRateCap 55. Sound is on, the FPS
        /// hack and PAL mode are off, and both jump list options are on.
        /// </summary>
        public static void SetMangoDefaults(AppSettings appSettings)
        {
            appSettings.AutoFrameskip = false;
            appSettings.Bitrate = MangoBitrate;
            appSettings.PhoneGen = 2;
            appSettings.FrameRateCap = 55;
            appSettings.EnableFPSHack = false;
            appSettings.UseSound = true;
            appSettings.FrameSkipCount = 1;
            appSettings.PALMode = false;
            appSettings.UseJumplistGroups = true;
            appSettings.UseJumplistStickyHeader = true;
        }

        /// <summary>
        /// Returns a detached instance whose Index stays 0 until a DataContext inserts it and
        /// AutoSync reads back the generated identity. FirstRun and the other untouched fields keep
        /// their defaults.
        /// </summary>
        public static AppSettings NodoDefault()
        {
            AppSettings newAppSettings = new AppSettings();
            SetNodoDefaults(newAppSettings);
            return newAppSettings;
        }

        /// <summary>
        /// Works like NodoDefault but applies the Mango preset.
        /// </summary>
        public static AppSettings MangoDefault()
        {
            AppSettings newAppSettings = new AppSettings();
            SetMangoDefaults(newAppSettings);
            return newAppSettings;
        }

        /// <summary>
        /// This is the primary key, generated by the database identity column. AutoSync OnInsert
        /// copies the new value into this field after SubmitChanges inserts the row, so the key is
        /// meaningful only after that point.
        /// </summary>
        private int _index;
        /// <summary>
        /// Needed if I decided later to inherit multiple settings.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity",
            CanBeNull = false, AutoSync = AutoSync.OnInsert)]
        public int Index
        {
            get { return _index; }
            set
            {
                if (_index != value)
                {
                    // The order matters: raising Changing after the write would let the change
                    // tracker take the new value as the original.
                    NotifyPropertyChanging("Index");
                    _index = value;
                    NotifyPropertyChanged("Index");
                }
            }
        }

        /// <summary>
        /// No preset sets this field, and a new instance starts with false, so the calling code
        /// decides when it changes.
        /// </summary>
        [Column]
        public bool FirstRun
        {
            get { return _firstRun; }
            set
            {
                if (value != _firstRun)
                {
                    NotifyPropertyChanging("FirstRun");
                    _firstRun = value;
                    NotifyPropertyChanged("FirstRun");
                }
            }
        }

        private bool _firstRun;

        /// <summary>
        /// When a preset sets it, it holds one of the two sample-rate constants; the setter itself
        /// accepts any int without a range check.
        /// </summary>
        [Column]
        public int Bitrate
        {
            get { return _bitrate; }
            set
            {
                if (value != _bitrate)
                {
                    NotifyPropertyChanging("Bitrate");
                    _bitrate = value;
                    NotifyPropertyChanged("Bitrate");
                }
            }
        }
        
        private int _bitrate;

        [Column]
        public bool AutoFrameskip
        {
            get { return _autoFrameskip; }
            set
            {
                if (value != _autoFrameskip)
                {
                    NotifyPropertyChanging("AutoFrameskip");
                    _autoFrameskip = value;
                    NotifyPropertyChanged("AutoFrameskip");
                }
            }
        }
        
        private bool _autoFrameskip;

        /// <summary>
        /// This is independent of HasKeyboard; nothing in this class keeps the two consistent.
        /// </summary>
        [Column]
        public bool UseKeyboard
        {
            get { return _useKeyboard; }
            set
            {
                if (value != _useKeyboard)
                {
                    NotifyPropertyChanging("UseKeyboard");
                    _useKeyboard = value;
                    NotifyPropertyChanged("UseKeyboard");
                }
            }
        }

        private bool _useKeyboard;

        /// <summary>
        /// SetNodoDefaults turns this off, and the other two presets turn it on.
        /// </summary>
        [Column]
        public bool UseSound
        {
            get { return _useSound; }
            set
            {
                if (_useSound != value)
                {
                    NotifyPropertyChanging("UseSound");
                    _useSound = value;
                    NotifyPropertyChanged("UseSound");
                }
            }
        }

        private bool _useSound;

        [Column]
        public bool ShowFPS
        {
            get { return _showFPS; }
            set
            {
                if (_showFPS != value)
                {
                    NotifyPropertyChanging("ShowFPS");
                    _showFPS = value;
                    NotifyPropertyChanged("ShowFPS");
                }
            }
        }

        private bool _showFPS;

        /// <summary>
        /// All three presets set this to false, so it is true only if something outside the presets
        /// sets it.
        /// </summary>
        [Column]
        public bool EnableFPSHack
        {
            get { return _enableFPSHack; }
            set
            {
                if (_enableFPSHack != value)
                {
                    NotifyPropertyChanging("EnableFPSHack");
                    _enableFPSHack = value;
                    NotifyPropertyChanged("EnableFPSHack");
                }
            }
        }


        private bool _enableFPSHack;

        /// <summary>
        /// The whole recent list is one string column. Because != compares string contents,
        /// assigning an equal but separate string raises no events. The string's format is decided
        /// by the code that builds it.
        /// </summary>
        [Column]
        public string RecentlyPlayedList
        {
            get { return _recentlyPlayedList; }
            set
            {
                if (_recentlyPlayedList != value)
                {
                    NotifyPropertyChanging("RecentlyPlayedList");
                    _recentlyPlayedList = value;
                    NotifyPropertyChanged("RecentlyPlayedList");
                }
            }
        }

        private string _recentlyPlayedList;

        [Column]
        public bool HasKeyboard
        {
            get { return _hasKeyboard; }
            set
            {
                if (value != _hasKeyboard)
                {
                    NotifyPropertyChanging("HasKeyboard");
                    _hasKeyboard = value;
                    NotifyPropertyChanged("HasKeyboard");
                }
            }
        }

        private bool _hasKeyboard;

        /// <summary>
        /// UseDropbox and UseSkydrive are separate columns; nothing here stops both from being true
        /// at once.
        /// </summary>
        [Column]
        public bool UseDropbox
        {
            get { return _useDropbox; }
            set
            {
                if (value != _useDropbox)
                {
                    NotifyPropertyChanging("UseDropbox");
                    _useDropbox = value;
                    NotifyPropertyChanged("UseDropbox");
                }
            }
        }

        private bool _useDropbox;
        
        [Column]
        public bool UseSkydrive
        {
            get { return _useSkydrive; }
            set
            {
                if (value != _useSkydrive)
                {
                    NotifyPropertyChanging("UseSkydrive");
                    _useSkydrive = value;
                    NotifyPropertyChanged("UseSkydrive");
                }
            }
        }

        private bool _useSkydrive;
        /// <summary>
        /// The presets use 0 for Nodo, 20 for Nodo with sound and 55 for Mango; the setter enforces
        /// no range.
        /// </summary>
        [Column]
        public int FrameRateCap
        {
            get { return _frameRateCap; }
            set
            {
                if (value != _frameRateCap)
                {
                    NotifyPropertyChanging("FrameRateCap");
                    _frameRateCap = value;
                    NotifyPropertyChanged("FrameRateCap");
                }
            }
        }

        private int _frameRateCap;

        /// <summary>
        /// Both Nodo presets set this to 1, and the Mango preset sets it to 2.
        /// </summary>
        [Column]
        public int PhoneGen
        {
            get { return _phoneGen; }
            set
            {
                if (value != _phoneGen)
                {
                    NotifyPropertyChanging("PhoneGen");
                    _phoneGen = value;
                    NotifyPropertyChanged("PhoneGen");
                }
            }
        }

        private int _phoneGen;

        [Column]
        public bool UseJumplistStickyHeader
        {
            get { return _useJumplistStickyHeader; }
            set
            {
                if (value != _useJumplistStickyHeader)
                {
                    NotifyPropertyChanging("UseJumplistStickyHeader");
                    _useJumplistStickyHeader = value;
                    NotifyPropertyChanged("UseJumplistStickyHeader");
                }
            }
        }

        private bool _useJumplistStickyHeader;

        [Column]
        public bool UseJumplistGroups
        {
            get { return _useJumplistGroups; }
            set
            {
                if (value != _useJumplistGroups)
                {
                    NotifyPropertyChanging("UseJumplistGroups");
                    _useJumplistGroups = value;
                    NotifyPropertyChanged("UseJumplistGroups");
                }
            }
        }

        private bool _useJumplistGroups;

        /// <summary>
        /// A 64-bit column whose unit is set by the code that accumulates it.
        /// </summary>
        [Column]
        public long TimeSpent
        {
            get { return _timeSpent; }
            set
            {
                if (value != _timeSpent)
                {
                    NotifyPropertyChanging("TimeSpent");
                    _timeSpent = value;
                    NotifyPropertyChanged("TimeSpent");
                }
            }
        }

        private long _timeSpent;

        /// <summary>
        /// Every preset sets this to false.
        /// </summary>
        [Column]
        public bool PALMode
        {
            get { return _palMode; }
            set
            {
                if (value != _palMode)
                {
                    NotifyPropertyChanging("PALMode");
                    _palMode = value;
                    NotifyPropertyChanged("PALMode");
                }
            }
        }

        private bool _palMode;

        /// <summary>
        /// The presets use 2, 4 and 1. AutoFrameskip is true alongside 2 and 4 and false alongside
        /// 1.
        /// </summary>
        [Column]
        public int FrameSkipCount
        {
            get { return _frameSkipCount; }
            set 
            {
                if (_frameSkipCount != value)
                {
                    NotifyPropertyChanging("FrameSkipCount");
                    _frameSkipCount = value;
                    NotifyPropertyChanged("FrameSkipCount");
                }                    
            }
        }

        private int _frameSkipCount;

        /// <summary>
        /// No preset touches this, so it stays false until set elsewhere.
        /// </summary>
        [Column]
        public bool FullscreenStretch
        {
            get { return _fullscreenStretch; }
            set 
            {
                if (_fullscreenStretch != value)
                {
                    NotifyPropertyChanging("FullscreenStretch");
                    _fullscreenStretch = value;
                    NotifyPropertyChanged("FullscreenStretch");
                }      
            }
        }
        private bool _fullscreenStretch;

        /// <summary>
        /// A persisted string, separate from the static AppVersion. Nothing in this class copies
        /// AppVersion into it, so it holds whatever value was last stored.
        /// </summary>
        [Column]
        public string CurrentVersion
        {
            get { return _currentVersion; }
            set
            {
                if (_currentVersion != value)
                {
                    NotifyPropertyChanging("CurrentVersion");
                    _currentVersion = value;
                    NotifyPropertyChanged("CurrentVersion");
                }
            }
        }

        private string _currentVersion;
    }

    /// <summary>
    /// A saved-state row holding a slot number, a game index and two isolated-storage paths. It
    /// links to its game only through the GameIndex integer, because no association is declared.
    /// </summary>
    [Table]
    public class SaveState : INotifyPropertyChanging, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region INotifyPropertyChanging Members

        public event PropertyChangingEventHandler PropertyChanging;
        private void NotifyPropertyChanging(String propertyName)
        {
            PropertyChangingEventHandler handler = PropertyChanging;
            if (null != handler)
            {
                handler(this, new PropertyChangingEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// This image exists only at run time: it has no Column attribute, so it is never stored.
        /// Its setter raises only PropertyChanged, so bindings update but the DataContext never
        /// records a modification.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage _thumbnail;
        public System.Windows.Media.Imaging.BitmapImage Thumbnail 
        {
            get
            {
                return _thumbnail;
            }
            set
            {
                if (_thumbnail != value)
                {
                    _thumbnail = value;
                    NotifyPropertyChanged("Thumbnail");
                }
            }
        }

        /// <summary>
        /// Uses the same database-generated identity key as AppSettings.Index and reads 0 until the
        /// row is inserted.
        /// </summary>
        private int _index;
        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity",
            CanBeNull = false, AutoSync = AutoSync.OnInsert)]
        public int Index
        {
            get { return _index; }
            set
            {
                if (_index != value)
                {
                    NotifyPropertyChanging("Index");
                    _index = value;
                    NotifyPropertyChanged("Index");
                }
            }
        }

        /// <summary>
        /// A plain integer column; LINQ to SQL enforces no reference to a game row, so deleting a
        /// game does not touch its save states through this class.
        /// </summary>
        private int _gameIndex;
        [Column]
        public int GameIndex
        {
            get { return _gameIndex; }
            set
            {
                if (value != _gameIndex)
                {
                    NotifyPropertyChanging("GameIndex");
                    _gameIndex = value;
                    NotifyPropertyChanged("GameIndex");
                }
            }
        }

        /// <summary>
        /// The setter accepts any int, and AppSettings.MaxSaveStates is not consulted here.
        /// </summary>
        private int _slot;
        [Column]
        public int Slot
        {
            get { return _slot; }
            set 
            {
                if (value != _slot)
                {
                    NotifyPropertyChanging("Slot");
                    _slot = value;
                    NotifyPropertyChanged("Slot");       
                }             
            }
        }

        //No need to store thumbnail, just create.
        private string _thumbnailPath;
        [Column]
        public string ThumbnailPath
        {
            get { return _thumbnailPath; }
            set 
            {
                if (value != _thumbnailPath)
                {
                    NotifyPropertyChanging("ThumbnailPath");
                    _thumbnailPath = value;
                    NotifyPropertyChanged("ThumbnailPath");
                }
            }
        }

        /// <summary>
        /// This is a path relative to the application's isolated storage, because HasSaveState
        /// looks the file up there.
        /// </summary>
        private string _path;
        [Column]
        public string Path
        {
            get { return _path; }
            set 
            {
                if (value != _path)
                {
                    NotifyPropertyChanging("Path");
                    _path = value;
                    NotifyPropertyChanged("Path");
                }
            }
        }

        private bool _autoSave;
        [Column]
        public bool AutoSave
        {
            get { return _autoSave; }
            set 
            {
                if (value != _autoSave)
                {
                    NotifyPropertyChanging("AutoSave");
                    _autoSave = value;
                    NotifyPropertyChanged("AutoSave");
                }
            }
        }

        /// <summary>
        /// Nullable and mapped with CanBeNull, so a row with no save time reads as null. Comparing
        /// two nulls with != gives false, so setting null again raises no events.
        /// </summary>
        private DateTime? _lastSaved;
        [Column(CanBeNull=true)]
        public DateTime? LastSaved
        {
            get { return _lastSaved; }
            set
            {
                if (value != _lastSaved)
                {
                    NotifyPropertyChanging("LastSaved");
                    _lastSaved = value;
                    NotifyPropertyChanged("LastSaved");
                }
            }
        }

        /// <summary>
        /// Returns false for a null or empty Path without opening storage. Otherwise it opens the
        /// app's user store, checks that the file exists and disposes the store handle before
        /// returning. A set Path whose file has been deleted also gives false.
        /// </summary>
        public bool HasSaveState()
        {
            if (String.IsNullOrEmpty(Path))
            {
                return false;
            }
            else
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    return store.FileExists(Path);
                }
            }
        }

        /// <summary>
        /// Runs the same check for ThumbnailPath. A true result means only that the file exists,
        /// not that Thumbnail has been loaded.
        /// </summary>
        public bool HasThumbnail()
        {
            if (String.IsNullOrEmpty(ThumbnailPath))
            {
                return false;
            }
            else
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    return store.FileExists(ThumbnailPath);
                }
            }
        }
    }
}
