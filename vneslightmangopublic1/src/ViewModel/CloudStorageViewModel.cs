/*
 * Drives a cloud storage browser page. It shows the current folder's items from a data service, or
 * fixed sample items in the designer, and acts on a tapped item according to its kind. Folders are
 * listed, and archives and ROM files are downloaded and their results reported. Save state backups
 * are downloaded after a confirmation and then unpacked. Service calls are started on the UI
 * dispatcher, and the work is bracketed by a busy indicator that the page supplies through
 * SetBusyAction.
 */
namespace vneslightmangopublic1.ViewModel
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
	using System.Windows;
	using GalaSoft.MvvmLight.Command;
    using Microsoft.Live.Controls;
	using Telerik.Windows.Controls;
    using vneslightmangopublic1.DB;
    using vneslightmangopublic1.Model;

    public class CloudStorageViewModel : GalaSoft.MvvmLight.ViewModelBase
    {

        private SkydriveDataService _dataService;
        /// <summary>
        /// Sample items used only in design mode, when no data service exists.
        /// </summary>
        private ObservableCollection<SkydriveData> _dummyData;

        private bool _canDownload;


        public string PageTitle { get; private set; }
        public SkydriveDataService DataService
        {
            get { return _dataService; }
        }

        /// <summary>
        /// The bound list of items: the sample set in the designer, and otherwise the service's
        /// current folder contents.
        /// </summary>
        public ObservableCollection<SkydriveData> Data
        {
            get
            {
                if (IsInDesignMode)
                    return _dummyData;
                return _dataService.CurrentData;
            }
        }

        public SignInButton SignInButton
        {
            get { return _dataService.SignInButton; }
        }
        public bool IsConnected
        {
            get { return _dataService.IsConnected; }
        }

        public bool CanDownload
        {
            get { return _canDownload; }
            set
            {
                // PropertyChanged is raised only on a real change, so setting the same value twice
                // notifies once.
                if (_canDownload == value)
                    return;

                _canDownload = value;
                RaisePropertyChanged("CanDownload");
            }
        }

        public RelayCommand<string> ListFolder { get; private set; }
        
        public void RefreshCurrentFolder()
        {
            // Runs on the UI thread, where the busy callback and the message box can touch UI
            // elements.
            GalaSoft.MvvmLight.Threading.DispatcherHelper.UIDispatcher.BeginInvoke(()=>
            {
                DoSetBusy(true);
                _dataService.RefreshCurrentFolder((success, msg) => 
                {
                    DoSetBusy(false);
                    if (!success)
                    {
                        RadMessageBox.Show(msg);
                    }
                });
            });

        }
        /// <summary>
        /// A null-checked wrapper around the page's busy callback, so listing and refreshing work
        /// even before SetBusyAction has been called.
        /// </summary>
        private void DoSetBusy(bool isBusy)
        {
            if (_setBusy != null)
                _setBusy(isBusy);
        }

        public CloudStorageViewModel()
        {
            PageTitle = "SkyDrive";

            // Outside the designer the real service is created. In the designer only the sample
            // data is, so members that reach the service need the real mode.
            if (!IsInDesignMode)
            {
                _dataService = new SkydriveDataService();
            }
            else
            {
                _dummyData = new ObservableCollection<SkydriveData>
                {
                    new SkydriveData{ Name = "My Folder", Id="something", Type="folder"},
                    new SkydriveData{ Name = "My Other Folder", Id="something", Type="folder"},
                    new SkydriveData{ Name = "Mega Man III.nes", Id="something", Type="file"},
                    new SkydriveData{ Name = "Super Mario Bros 2.nes", Id="something", Type="file"},
                    new SkydriveData{ Name = "Bucky O'Hare.nes", Id="something", Type="file"},
                    new SkydriveData{ Name = "Mega Man II.nes", Id="something", Type="file"}
                };
            }

            CreateCommands();
        }

        private void CreateCommands()
        {
            ListFolder = new RelayCommand<string>((id) =>
                {
                    GalaSoft.MvvmLight.Threading.DispatcherHelper.UIDispatcher.BeginInvoke(()=>
                        {
                            // First throws InvalidOperationException when no item in Data carries
                            // the id.
                            var item = Data.Where(n=>n.Id == id).First();

                            // Kinds are tested in order. An item that counts as a folder never
                            // reaches the later branches, and one that is both a file and a save
                            // state is downloaded rather than restored.
                            if (item.IsFolder)
                            {
                                DoSetBusy(true);
                                _dataService.ListFolder(id, false, (success, msg) =>
                                {
                                    DoSetBusy(false);
                                    if (!success)
                                    {
                                        RadMessageBox.Show("error", MessageBoxButtons.OK, msg);
                                    }
                                });
                            }
                            else if(item.IsArchive || item.IsNESFile || item.IsFile)
                            {
                                // Runs when the download ends: it clears the busy state, then
                                // passes the list of ROM states to the status display, or shows
                                // the error message.
                                Action<bool,string,System.Collections.Generic.List<ROMState>> onFinished = (success, msg, filesAdded) =>
                                    {
                                        // This calls _setBusy directly, unlike the folder branch,
                                        // so this branch relies on SetBusyAction having been
                                        // called first.
                                        _setBusy(false);
                                        if (success)
                                        {
                                            NESZipFileHandler.DisplayROMStateStatus(filesAdded);
                                        }
                                        else
                                        {
                                            RadMessageBox.Show("error", MessageBoxButtons.OK, msg);
                                        }
                                    };

                                // The item and its completion callback travel together in one
                                // tuple, so the service can report back for this file.
                                var tuple = new DB.Tuple<SkydriveData, Action<bool, string, System.Collections.Generic.List<ROMState>>>(item, onFinished);

                                _setBusy(true);
                                _dataService.DownloadFile(tuple);
                            }
                            else if (item.IsSavestate)
                            {
                                RadMessageBox.Show("Restore save states", 
                                    MessageBoxButtons.OKCancel, 
                                    "Are you sure you want to restore your save states from this backup? Current save states may be overwritten.",
                                    null,
                                    false,
                                    true,
                                    System.Windows.HorizontalAlignment.Stretch, 
                                    VerticalAlignment.Top,
                                    args =>
                                        {
                                            // Nothing is downloaded unless the user confirms,
                                            // since restoring may overwrite the current save
                                            // states.
                                            if(args.Result == DialogResult.OK)
                                            {
                                                _setBusy(true);
                                                _dataService.DownloadSavestate(item, (success)=>
                                                    {
                                                        _setBusy(false);

                                                        if (success)
                                                        {
                                                            // The downloaded backup is read from the archivetemp
                                                            // folder under the item's own name.
                                                            var backupPath = System.IO.Path.Combine("archivetemp", item.Name);
                                                            var handler = new CloudSavestateHandler();
                                                            if (handler.DecompressSavestates(backupPath))
                                                                RadMessageBox.Show("Success", MessageBoxButtons.OK, "Successfully restored your save states.");
                                                            else
                                                                RadMessageBox.Show("error", MessageBoxButtons.OK, "Unable to restore the save states from this backup.");
                                                        }
                                                        else
                                                        {
                                                            RadMessageBox.Show("error", MessageBoxButtons.OK, "Unable to download save state archive :(");
                                                        }
                                                    });
                                            }
                                        });
                            }
                        });
                       
                });
        }

        /// <summary>
        /// The busy callback supplied by the page; it is null until SetBusyAction runs.
        /// </summary>
        private Action<bool> _setBusy;

        /// <summary>
        /// Lets the page hand in the routine that shows or hides its busy indicator; call it before
        /// any download or restore.
        /// </summary>
        public void SetBusyAction(Action<bool> setBusy)
        {
            _setBusy = setBusy;
        }
    }
}
