/*
 * Describes one stored game as a LINQ to SQL entity and builds its isolated-storage file names,
 * mostly from OriginalShortName. Every property setter compares against its backing field and,
 * only on a real change, raises PropertyChanging, writes the field, then raises PropertyChanged,
 * the sequence the data context and bindings both watch. Path members join a fixed folder with a
 * name: "roms" for game files, "sav" for slot saves and the battery file, "thumb" for images. The
 * Has methods open the user store on each call and only test whether such a file exists. Members
 * without a slot argument read CurrentSavestate, so setting it first redirects them to another
 * slot.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using System.IO;
using System.IO.IsolatedStorage;
using System.Data.Linq.Mapping;

namespace vneslightmangopublic1.DB
{
    /// <summary>
    /// One stored game, mapped to a LINQ to SQL table. Only [Column] members are persisted;
    /// thumbnails are loaded at run time and set afterward.
    /// </summary>
    [Table]
    public class NesEntry : INotifyPropertyChanged, INotifyPropertyChanging
    {
        public const string ZipType = "Zip";
        public const string IsolatedStoreFile = "IsoFile";
        /// <summary>
        /// Root folder that GetFullPath prefixes, so "Contra.nes" becomes "roms\Contra.nes".
        /// </summary>
        public const string IsolatedFilePath = "roms";
        /// <summary>
        /// Folder shared by the slot save files and the battery file, so FullSaveFilePath,
        /// FullSaveFilePathByIndex and FullSRAMFilePath all start with "sav".
        /// </summary>
        public const string IsolatedSaveFilePath = "sav";
        public const string NoThumbnailPath = "AppIcons/Dark/folder.png";

        #region Binding properties.

        #region PropertyChanged

        // Raise PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Called after the backing field is written, so handlers that read the property get the
        /// new value.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            // With no subscribers nothing is raised and no event args are created.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangingEventHandler PropertyChanging;

        // Used to notify that a property is about to change
        private void NotifyPropertyChanging(string propertyName)
        {
            // Called before the field is written, so a listener that reads the property here still
            // sees the old value.
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// Looks at the slot chosen by CurrentSavestate.
        /// </summary>
        public bool HasSaveState()
        {
            // The store is opened and disposed on every call, so the answer reflects the file at
            // that moment and checking many entries repeats the cost.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.FileExists(FullSaveFilePath);
            }
        }

        /// <summary>
        /// Takes the slot as an argument, so CurrentSavestate is neither read nor changed.
        /// </summary>
        public bool HasSaveStateByIndex(int index)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.FileExists(FullSaveFilePathByIndex(index));
            }
        }

        /// <summary>
        /// Tests the single per-game ".sram" file under "sav".
        /// </summary>
        public bool HasSRAM()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.FileExists(FullSRAMFilePath);
            }
        }
        /// <summary>
        /// Drops only the last extension, for example "Contra.II.nes" gives "Contra.II"; a name
        /// with no dot comes back unchanged.
        /// </summary>
        public static string GetShortName(string fileName)
        {
            
            // LastIndexOf finds the final dot, so a name whose only dot is its first character,
            // such as ".nes", gives dot 0 and an empty result; a null fileName throws here.
            var dot = fileName.LastIndexOf('.');
            if (dot != -1)
            {
                return fileName.Substring(0, dot);
            }
            else
            {
                return fileName;
            }
            
        }

        /// <summary>
        /// Only joins strings and never touches storage; because Path.Combine returns the second
        /// part alone when it is rooted, an absolute fileName would drop the "roms" folder.
        /// </summary>
        public static string GetFullPath(string fileName)
        {
            return System.IO.Path.Combine(IsolatedFilePath, fileName);
        }

        /// <summary>
        /// Not a column, so it is never stored and starts null after a query.
        /// </summary>
        public BitmapImage Thumbnail
        {
            get { return _thumbnail; }
            set
            {
                // BitmapImage compares by reference here, so assigning the same instance again
                // raises no events.
                if (_thumbnail != value)
                {
                    NotifyPropertyChanging("Thumbnail");
                    _thumbnail = value;
                    NotifyPropertyChanged("Thumbnail");
                }
            }
        }

        /// <summary>
        /// Like Thumbnail, this image has no Column attribute and must be set again after each
        /// load.
        /// </summary>
        public BitmapImage SmallThumbnail
        {
            get { return _smallThumbnail; }
            set
            {
                if (_smallThumbnail != value)
                {
                    NotifyPropertyChanging("SmallThumbnail");
                    _smallThumbnail = value;
                    NotifyPropertyChanged("SmallThumbnail");
                }
            }
        }

        [Column()]
        public string ShortName
        {
            get { return _shortName; }
            set
            {
                // String != compares by value, so assigning an equal string raises no events.
                if (_shortName != value)
                {
                    NotifyPropertyChanging("ShortName");
                    _shortName = value;
                    NotifyPropertyChanged("ShortName");
                }
            }
        }

        [Column]
        public bool SaveStatesInitialized
        {
            get { return _saveStatesInitialized; }
            set
            {
                if (_saveStatesInitialized != value)
                {
                    NotifyPropertyChanging("SaveStatesInitialized");
                    _saveStatesInitialized = value;
                    NotifyPropertyChanged("SaveStatesInitialized");
                }
            }
        }

        /// <summary>
        /// Every derived path reads this, so changing it after files exist points those members at
        /// new names and files under the old name are no longer found through them.
        /// </summary>
        [Column()]
        public string OriginalShortName
        {
            get { return _originalShortName; }
            set
            {
                if (_originalShortName != value)
                {
                    NotifyPropertyChanging("OriginalShortName");
                    _originalShortName = value;
                    NotifyPropertyChanged("OriginalShortName");
                }
            }
        }

        /// <summary>
        /// PropertyChanging is raised before each write so the LINQ to SQL change tracker can
        /// record the old value.
        /// </summary>
        [Column()]
        public string FullPath
        {
            get { return _fullPath; }
            set
            {
                if (_fullPath != value)
                {
                    NotifyPropertyChanging("FullPath");
                    _fullPath = value;
                    NotifyPropertyChanged("FullPath");
                }
            }
        }

        /// <summary>
        /// A stored flag kept apart from the Thumbnail image, so it survives a query while the
        /// image has to be reloaded.
        /// </summary>
        [Column()]
        public bool HasThumbnail
        {
            get { return _hasThumbnail; }
            set
            {
                if (_hasThumbnail != value)
                {
                    NotifyPropertyChanging("HasThumbnail");
                    _hasThumbnail = value;
                    NotifyPropertyChanged("HasThumbnail");
                }
            }
        }

        /// <summary>
        /// All thumbnail and save paths are keyed on OriginalShortName, not ShortName, so renaming
        /// a game keeps its files.
        /// </summary>
        public string FullThumbnailPath
        {
            // The "[thumb]" and "[smallthumb]" suffixes keep both images in one folder without
            // clashing, for example "thumb\Contra[thumb].png".
            get { return System.IO.Path.Combine("thumb", OriginalShortName + "[thumb].png"); }
        }

        public string FullSmallThumbnailPath
        {
            // For OriginalShortName "Contra" this gives "thumb\Contra[smallthumb].png".
            get { return System.IO.Path.Combine("thumb", OriginalShortName + "[smallthumb].png"); }
        }


        /// <summary>
        /// For example OriginalShortName "Contra" and index 2 give "sav\Contra[2].sav".
        /// </summary>
        public string FullSaveFilePathByIndex(int index)
        {
            // The index is not range checked, so any int yields a file name; for example -1 gives
            // "sav\Contra[-1].sav".
            return System.IO.Path.Combine(IsolatedSaveFilePath, string.Format("{0}[{1}]{2}", OriginalShortName, index, ".sav"));
        }
        /// <summary>
        /// Follows CurrentSavestate, so changing the slot changes which file this points to.
        /// </summary>
        public string FullSaveFilePath
        {
            // Builds the same string as FullSaveFilePathByIndex(CurrentSavestate), so a change to
            // the naming has to be made in both places.
            get { return System.IO.Path.Combine(IsolatedSaveFilePath, string.Format("{0}[{1}]{2}", OriginalShortName, CurrentSavestate, ".sav")); }
        }

        /// <summary>
        /// Follows CurrentSavestate, while the overload that takes an int checks a slot given by
        /// the caller.
        /// </summary>
        public bool HasSaveStateThumb()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.FileExists(FullSaveStateThumbFilePath);
            }
        }

        public bool HasSaveStateThumb(int index)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.FileExists(FullSaveStateThumbFilePathByIndex(index));
            }
        }

        /// <summary>
        /// Slot thumbnails sit in "thumb" next to the game thumbnails; for example
        /// "thumb\Contra[2][thumb].png" differs from "thumb\Contra[thumb].png".
        /// </summary>
        public string FullSaveStateThumbFilePathByIndex(int index)
        {
            return System.IO.Path.Combine("thumb", string.Format("{0}[{1}]{2}", OriginalShortName, index, "[thumb].png"));
        }

        public string FullSaveStateThumbFilePath
        {
            // Same format as FullSaveStateThumbFilePathByIndex with CurrentSavestate as the index,
            // so the two must be kept in step.
            get { return System.IO.Path.Combine("thumb", string.Format("{0}[{1}]{2}", OriginalShortName, CurrentSavestate, "[thumb].png")); }
        }

        /// <summary>
        /// Battery save is one file per game and does not depend on the save-state slot.
        /// </summary>
        public string FullSRAMFilePath {
            // For "Contra" this gives "sav\Contra.sram"; the different extension keeps it apart
            // from the bracketed ".sav" slot files in the same folder.
            get { return System.IO.Path.Combine(IsolatedSaveFilePath, OriginalShortName + ".sram"); }
        }

        /// <summary>
        /// CanBeNull lets the column hold NULL, which maps to a DateTime? with no value.
        /// </summary>
        [Column(CanBeNull = true)]
        public DateTime? LastPlayed
        {
            get { return _lastPlayed; }
            set
            {
                // Raises events only when the null state changes or both values are present and
                // differ.
                if (_lastPlayed.HasValue != value.HasValue || (_lastPlayed.HasValue && _lastPlayed.Value != value.Value))
                {
                    // For example null to null, or the same time set twice, raises nothing, while
                    // null to a time or a time to null raises both events.
                    NotifyPropertyChanging("LastPlayed");
                    _lastPlayed = value;
                    NotifyPropertyChanged("LastPlayed");
                }
            }
        }

        /// <summary>
        /// Persisted, so the chosen slot survives a restart; a new entry starts at 0, which makes
        /// FullSaveFilePath end in "[0].sav".
        /// </summary>
        [Column()]
        public int CurrentSavestate
        {
            get { return _currentSavestate; }
            set
            {
                if (_currentSavestate != value)
                {
                    NotifyPropertyChanging("CurrentSavestate");
                    _currentSavestate = value;
                    NotifyPropertyChanged("CurrentSavestate");
                }
            }
        }
        [Column()]
        public int PlayCount
        {
            get { return _playCount; }
            set
            {
                if (_playCount != value)
                {
                    NotifyPropertyChanging("PlayCount");
                    _playCount = value;
                    NotifyPropertyChanged("PlayCount");
                }
            }
        }

        [Column()]
        public string FileName
        {
            get { return _fileName; }
            set
            {
                if (_fileName != value)
                {
                    NotifyPropertyChanging("FileName");
                    _fileName = value;
                    NotifyPropertyChanged("FileName");
                }
            }
        }

        [Column()]
        public string Type
        {
            get { return _type; }
            set
            {
                if (_type != value)
                {
                    NotifyPropertyChanging("Type");
                    _type = value;
                    NotifyPropertyChanged("Type");
                }
            }
        }

        [Column()]
        public long ZipIndex
        {
            get
            {
                return this._zipIndex;
            }
            set
            {
                if ((this._zipIndex != value))
                {
                    this.NotifyPropertyChanging("ZipIndex");
                    this._zipIndex = value;
                    this.NotifyPropertyChanged("ZipIndex");
                }
            }
        }

        [Column()]
        public bool IsPinned
        {
            get
            {
                return this._isPinned;
            }
            set
            {
                if ((value != this._isPinned))
                {
                    this.NotifyPropertyChanging("IsPinned");
                    this._isPinned = value;
                    this.NotifyPropertyChanged("IsPinned");
                }
            }
        }

        /// <summary>
        /// The database assigns the key on insert and AutoSync writes it back, so a new entry has 0
        /// until it is submitted.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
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
        #endregion

        /// <summary>
        /// These fields are written only through the setters above, which is what raises the
        /// events; writing one directly would hide the change from bindings and the change tracker.
        /// </summary>
        BitmapImage _thumbnail;
        BitmapImage _smallThumbnail;
        string _shortName;
        bool _saveStatesInitialized;
        string _originalShortName;
        string _fullPath;
        bool _hasThumbnail;
        DateTime? _lastPlayed;
        int _currentSavestate;
        int _playCount;
        string _fileName;
        string _type;
        long _zipIndex;
        bool _isPinned;
        int _index;
    }


}
