/*
 * Describes one SkyDrive entry by name, id and a type string. The Is… properties compare that
 * string against the five type constants. Only IsDownloaded raises change notifications, so
 * bindings see download status updates but not later changes to Name, Id or Type.
 */
using System;
using GalaSoft.MvvmLight;
using Microsoft.Live;

namespace vneslightmangopublic1.Model
{
    public class SkydriveData : ObservableObject
    {
        public const string FolderDataType = "folder";
        public const string FileDataType = "file";
        public const string SavestateDataType = "savestate";
        public const string NESDataType = "nes";
        public const string ArchiveDataType = "archive";

        public string Name
        {
            get;
            set;
        }
        public string Id
        {
            get;
            set;
        }
        public bool IsFile
        {
            get
            {
                // The comparison is exact and case-sensitive, so a Type of "File" or null makes
                // this and every other Is… property false.
                return Type == FileDataType;
            }
        }
        public bool IsFolder
        {
            get
            {
                return Type == FolderDataType;
            }
        }
        public bool IsSavestate
        {
            get
            {
                return Type == SavestateDataType;
            }
        }
        public bool IsArchive
        {
            get
            {
                return Type == ArchiveDataType;
            }
        }
        public bool IsNESFile
        {
            get
            {
                return Type == NESDataType;
            }
        }

        /// <summary>
        /// Expected to hold one of the type constants above; any other value, including null,
        /// matches none of the Is… checks.
        /// </summary>
        public string Type
        {
            get;
            set;
        }

        const string IsDownloadedPropertyName = "IsDownloaded";

        private bool _isDownloaded = false;
        public bool IsDownloaded
        {
            get { return _isDownloaded; }
            set
            {
                // Returning on an equal value keeps a repeated assignment of the same status from
                // raising a redundant PropertyChanged.
                if (_isDownloaded == value)
                    return;
                _isDownloaded = value;

                RaisePropertyChanged(IsDownloadedPropertyName);
            }
        }
        public SkydriveData()
        {
        }
    }
}
