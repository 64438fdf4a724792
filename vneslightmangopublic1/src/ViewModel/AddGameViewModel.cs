/*
 * Backs a page where games are added from a web address or save states are backed up to SkyDrive;
 * both actions are started through relay commands built in the constructor. The page hands in a
 * busy callback through SetBusyIndicator. Each action switches that callback on with a status
 * message, and switches it off with an empty string when it finishes or fails. A web download goes
 * through RomDownloader, whose completion event leads to NESZipFileHandler adding database entries
 * from the downloaded file. A backup compresses the save states with CloudSavestateHandler and
 * uploads the archive from isolated storage. Results and errors are reported through
 * RadMessageBox.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using vneslightmangopublic1.Model;
using System.Windows;
using Microsoft.Phone.Tasks;
using Eltenia.Net;
using vneslightmangopublic1.DB;
using GalaSoft.MvvmLight.Threading;
using System.IO.IsolatedStorage;
using Telerik.Windows.Controls;
namespace vneslightmangopublic1.ViewModel
{
    public class AddGameViewModel : ViewModelBase
    {

        #region Public Data

        /// <summary>
        /// Gets the welcome title of this page
        /// </summary>
        public string PageTitle { get; private set; }

    	public RelayCommand<string> AddFileFromUrl { get; private set; }
		public RelayCommand BackupSavestates { get; private set; }


    	private const string IsBusyPropertyName = "IsBusy";

		private bool _isBusy;
		/// <summary>
		/// Gets and sets the IsBusy property.
		/// </summary>
		public bool IsBusy
		{
			get
			{
				return _isBusy;
			}

			set
			{
				if (_isBusy == value)
				{
					return;
				}
				_isBusy = value;

				// Update bindings, no broadcast
				RaisePropertyChanged(IsBusyPropertyName);
			}
		}

		/// <summary>
		/// Receives a busy flag and a status message; stays null until SetBusyIndicator is called.
		/// </summary>
		Action<bool, string> _busyCallback;

		public string SkyDriveHintText
		{
			get;
			private set;
		}

		public string WebHintText
		{
			get;
			private set;
		}
    	#endregion



        #region Setup Stuff Methods
        /// <summary>
        /// Initializes a new instance of the AddGameViewModel class.
        /// </summary>
        public AddGameViewModel()
        {
            PageTitle = "add games";
            SkyDriveHintText = "Sign in to SkyDrive to add games or even backup your save states. Supported files are .nes, archive files zip or rar.";
            WebHintText = "You can also add games directly from the web.";
			
			CreateCommands();
		}

        // needed to start/stop the busy spinner
        public void SetBusyIndicator(Action<bool, string> busyCallback)
        {
            _busyCallback = busyCallback;
        }

        private void CreateCommands()
        {
            
            AddFileFromUrl = new RelayCommand<string>(AddFileFromWeb);
        	BackupSavestates = new RelayCommand(DoBackupSavestates);
        }
		#endregion

        #region Calls to Services

    	private void DoBackupSavestates()
    	{
    		// Nothing happens unless the user confirms with OK. The busy indicator is then
    		// switched on, and the compression and upload are queued on the UI dispatcher.
    		RadMessageBox.Show("Backup", MessageBoxButtons.OKCancel, "Are you sure you want to backup your current save states to SkyDrive?", closedHandler: args =>
    		{
    			if (args.Result == DialogResult.OK)
    			{
    				if (_busyCallback != null)
    					_busyCallback(true, "uploading save states...");
					GalaSoft.MvvmLight.Threading.DispatcherHelper.UIDispatcher.BeginInvoke(() =>
					{
						var saveStateHandler = new CloudSavestateHandler();

						// The archive is written to isolated storage. GetFullPath and FileName
						// later name that same file, once for opening it and once for the upload.
						var created = saveStateHandler.CompressSavestates(true, true, false);



						// A false result ends the backup with an error message and stops the busy
						// indicator before any file is opened.
						if (!created)
						{
							RadMessageBox.Show("error", MessageBoxButtons.OK, "Unable to compress the save states, might be none.");
							if (_busyCallback != null)
								_busyCallback(false, string.Empty);
							return;
						}
						var isoStore = IsolatedStorageFile.GetUserStoreForApplication();

						try
						{
							// If opening the file or starting the upload throws, the catch below
							// disposes the store and rethrows. Otherwise the upload callback
							// closes the stream and the store.
							var fileStream = isoStore.OpenFile(saveStateHandler.GetFullPath(), System.IO.FileMode.Open,
															   System.IO.FileAccess.Read);

							App.Locator.Cloud.DataService.UploadFile(saveStateHandler.FileName, fileStream, (success, error) =>
							{
								// The stream and its store stay open until the upload callback
								// runs, so they are closed here.
								fileStream.Close();
								isoStore.Dispose();

								if (_busyCallback != null)
									_busyCallback(false, string.Empty);
								if (success)
								{
									// On success the message names the uploaded file; on failure
									// the data service's error text is shown as it is.
									RadMessageBox.Show("Backup complete", MessageBoxButtons.OK, string.Format("{0} was uploaded to the root of your SkyDrive folder.",saveStateHandler.FileName));
								}
								else
								{
									RadMessageBox.Show(error, MessageBoxButtons.OK);
								}
							});


						}
						catch
						{
							// Only a failure to start the upload disposes the store here.
							if (isoStore != null)
								isoStore.Dispose();
							throw;
						}
					});
    			}
    		});
    	}

        private void DisplayError(string msg)
        {
            RadMessageBox.Show("error", MessageBoxButtons.OK, msg);
        }

        private void AddFileFromWeb(string url)
        {
            // Null or empty input is rejected before any busy indicator is started.
            if (string.IsNullOrEmpty(url))
            {
                DisplayError("Can't download an empty url :/");
                return;
            }
            var dispatcher = GalaSoft.MvvmLight.Threading.DispatcherHelper.UIDispatcher;

            var downloader = new RomDownloader(dispatcher);
            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                url = "http://" + url;

            // Attached before the download starts and detached again in OnDownloadCompleted, so
            // each downloader notifies this view model once.
            downloader.DownloadCompleted += OnDownloadCompleted;
            if (_busyCallback != null)
                _busyCallback(true, "downloading...");


			GalaSoft.MvvmLight.Threading.DispatcherHelper.UIDispatcher.BeginInvoke(() => 
			{
				downloader.Download(url);
			});
        }

        private void OnDownloadCompleted(object sender, WebRequestClientEventArgs e)
        {
            // The sender is kept because its FullName supplies the downloaded file's path for
            // extraction.
            var downloader = sender as RomDownloader;
            downloader.DownloadCompleted -= OnDownloadCompleted;

            // Either an error flag or an exception counts as failure. The busy indicator is then
            // stopped and a message shown on the UI thread, and nothing is extracted.
            if (e.Error || e.Exception != null)
            {
                DispatcherHelper.UIDispatcher.BeginInvoke(() =>
                {
                    _busyCallback(false, string.Empty);
                    RadMessageBox.Show("Error", MessageBoxButtons.OK, "Unable to download file :(");
                });
                return;
            }
            GalaSoft.MvvmLight.Threading.DispatcherHelper.UIDispatcher.BeginInvoke(() =>
			{
				ExtractFiles(downloader.FullName);
			});
            

        }
        private void ExtractFiles(string path)
        {
			var handler = new NESZipFileHandler();
			// The callback reports success, a message and the files added. The busy indicator is
			// stopped in either case before the result is shown.
			handler.AddDataBaseEntriesFromWebZipRewritten(path,(success, msg,filesAdded) =>
			{
				// stop the busy indicator
				_busyCallback(false, string.Empty);

				// succesful -- so display what was added
				if (success)
				{
					NESZipFileHandler.DisplayROMStateStatus(filesAdded);
				}
				// display an error from msg
				else
				{
					RadMessageBox.Show("error", MessageBoxButtons.OK, msg);
				}

			});
        }

        #endregion
    }
}
