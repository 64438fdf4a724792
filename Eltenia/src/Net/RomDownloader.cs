using System;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Threading;


namespace Eltenia.Net
{
	/// <summary>
	/// Downloads one file into isolated storage under archivetemp and raises DownloadCompleted with
	/// the outcome. Each property setter raises PropertyChanged only when the value actually
	/// changes.
	/// </summary>
	public class RomDownloader : INotifyPropertyChanged
	{
		/// <summary>
		/// Milliseconds that Download blocks the calling thread while waiting on _waitHandle.
		/// </summary>
		private const int WebRequestTimeout = 5000;

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnNotifyPropertyChanged(String info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		private bool _isAborted;

		public bool IsAborted
		{
			get { return _isAborted; }
			set {
				if (value != _isAborted)
				{
					_isAborted = value;
					OnNotifyPropertyChanged("IsAborted");
				}
			}
		}

		private string _status;

		public string Status
		{
			get { return _status; }
			set
			{
				if (value != _status)
				{
					_status = value;
					OnNotifyPropertyChanged("Status");
				}
			}
		}

		private string _title;

		public string Title
		{
			get { return _title; }
			set
			{
				if (value != _title)
				{
					_title = value;
					OnNotifyPropertyChanged("Title");
				}
			}
		}

		private long _bytesDownloaded;

		public long BytesDownloaded
		{
			get { return _bytesDownloaded; }
			set
			{
				if (value != _bytesDownloaded)
				{
					_bytesDownloaded = value;
					OnNotifyPropertyChanged("BytesDownloaded");
				}
			}
		}

		private string _fileName;

		public string FileName
		{
			get { return _fileName; }
			set
			{
				if (value != _fileName)
				{
					_fileName = value;
					OnNotifyPropertyChanged("FileName");
				}
			}
		}

		private string _fullName;

		public string FullName
		{
			get { return _fullName; }
			set
			{
				if (value != _fullName)
				{
					_fullName = value;
					OnNotifyPropertyChanged("FullName");
				}
			}
		}

		private string _contentType;

		public string ContentType
		{
			get { return _contentType; }
			set
			{
				if (value != _contentType)
				{
					_contentType = value;
					OnNotifyPropertyChanged("ContentType");
				}
			}
		}

		private long _fileSize;

		public long FileSize
		{
			get { return _fileSize; }
			set
			{
				if (value != _fileSize)
				{
					_fileSize = value;
					OnNotifyPropertyChanged("FileSize");
				}
			}
		}

		private bool _isBusy;

		public bool IsBusy
		{
			get { return _isBusy; }
			set
			{
				if (value != _isBusy)
				{
					_isBusy = value;
					OnNotifyPropertyChanged("IsBusy");
				}
			}
		}

		public event EventHandler<WebRequestClientEventArgs> DownloadCompleted;

		/// <summary>
		/// IsBusy is set before handlers run. The status is posted through the dispatcher like the
		/// others, so it follows them; only a success says completed.
		/// </summary>
		protected void OnDownloadCompleted(WebRequestClientEventArgs e)
		{
			IsBusy = false;
			if (!e.Error)
				_dispatcher.BeginInvoke(() => Status = "Download completed");

			if (DownloadCompleted != null)
			{
				DownloadCompleted(this, e);
			}
		}

		private HttpWebRequest _request;

		

		private ManualResetEvent _waitHandle = new ManualResetEvent(false);
		private readonly Dispatcher _dispatcher;

		public RomDownloader(Dispatcher dispatcher)
		{
			_dispatcher = dispatcher;
		}

		/// <summary>
		/// IsAborted is set before cancelling, so the callback of a request still in flight, which
		/// cancelling runs, reports Aborted. If cancelling throws, completion is raised here so
		/// listeners are not left waiting.
		/// </summary>
		public void Abort()
		{
			try
			{
				IsAborted = true;
				SafeSetStatus("Aborting");

				_request.Abort();
			}
			catch (Exception)
			{
				OnDownloadCompleted(new WebRequestClientEventArgs(true, new FailedToDownloadException(DownloadError.Aborted)));
			}
		}

		/// <summary>
		/// Posts the change through the dispatcher, so any thread can call this. The "Status: "
		/// prefix is added, and the value appears later, not immediately.
		/// </summary>
		private void SafeSetStatus(string status)
		{
			_dispatcher.BeginInvoke(() => Status = "Status: " + status);
		}

		private bool _timedOut;

		/// <summary>
		/// Starts an asynchronous request, and DownloadCallback handles the response on another
		/// thread. Any failure while creating or starting the request, such as a malformed address,
		/// is reported as Timeout.
		/// </summary>
		public void Download(string url)
		{
			SafeSetStatus("Starting the download.");

			try
			{
				_timedOut = false;
				IsAborted = false;
				// Reset before each request so that a signal left from an earlier download is not
				// seen.
				_waitHandle.Reset();

				_request = (HttpWebRequest)WebRequest.Create(url);
				_request.AllowAutoRedirect = true;

				_request.BeginGetResponse(DownloadCallback, _request);

				var ok = _waitHandle.WaitOne(RomDownloader.WebRequestTimeout);

				if (!ok)
				{
					_timedOut = true;
				}
			}
			catch (Exception)
			{
				OnDownloadCompleted(new WebRequestClientEventArgs(true, new FailedToDownloadException(DownloadError.Timeout)));
			}
		}

		/// <summary>
		/// Signals the waiting Download first; abort is checked next, then timeout, and only then is
		/// the response read.
		/// </summary>
		private void DownloadCallback(IAsyncResult asyncResult)
		{
			_waitHandle.Set();

			if (IsAborted)
			{
				SafeSetStatus("Aborted successfully");

				OnDownloadCompleted(new WebRequestClientEventArgs(true, new FailedToDownloadException(DownloadError.Aborted)));
				return;
			}

			if (_timedOut)
			{
				SafeSetStatus("Timeout");

				OnDownloadCompleted(new WebRequestClientEventArgs(true, new FailedToDownloadException(DownloadError.Timeout)));
				return;
			}

			try
			{
				SafeSetStatus("File found, downloading..");

				var request = (HttpWebRequest)asyncResult.AsyncState;

				var response = (HttpWebResponse)request.EndGetResponse(asyncResult);

				//
				// Detect Redirecter.
				//
				if (response.StatusCode == HttpStatusCode.Redirect)
				{
					var redirect = response.Headers["Location"];

					response.Close();
					response.Dispose();

					var uri = request.RequestUri.AbsoluteUri;

					// A redirect to the same URI would loop without end, so it fails instead.
					if (redirect == uri)
					{
						throw new FailedToDownloadException(DownloadError.Redirecter);
					}

					// Starts a new request for the redirect target, which then raises completion
					// itself. This call blocks the callback thread for up to WebRequestTimeout.
					Download(redirect);

					return;
				}

				// ResponseUri is the final address after automatic redirects, so the name comes
				// from where the file actually came from.
				var path = response.ResponseUri.AbsolutePath;

				ContentType = response.ContentType;

				//
				// Get the file name from the current URL's path,
				// i.e. http://localhost/testing.txt -> testing.txt
				//
				FileName = path.Substring(path.LastIndexOf("/") + 1);

				//
				// If filename is empty (i.e. http://host/) then use temp.x name.
				//
				if (string.IsNullOrEmpty(FileName))
				{
					FileName = "temp.x";
				}

				FullName = Path.Combine("archivetemp", FileName);

				using (var store = IsolatedStorageFile.GetUserStoreForApplication())
					using (response)
					{
						if (!store.DirectoryExists("archivetemp"))
						{
							store.CreateDirectory("archivetemp");

						}

						// An earlier file with the same name is replaced, not appended to.
						if (store.FileExists(FullName))
						{
							store.DeleteFile(FullName);
						}

						using (var stream = store.CreateFile(FullName))
						{
							using (var httpStream = response.GetResponseStream())
							{
								// Copies in 4096-byte chunks. A Read that returns 0 marks the end
								// of the stream.
								byte[] buffer = new byte[4096];

								int bytesRead;

								while ((bytesRead = httpStream.Read(buffer, 0, buffer.Length)) != 0)
								{
									stream.Write(buffer, 0, bytesRead);
								}
							}
						}
					}

				OnDownloadCompleted(new WebRequestClientEventArgs(false, null));
			}
			catch (WebException)
			{
                // Any WebException, including an error status from EndGetResponse, is reported as
                // Timeout.
                SafeSetStatus("Operation timed out.");
				OnDownloadCompleted(new WebRequestClientEventArgs(true, new FailedToDownloadException(DownloadError.Timeout)));
			}
			catch (Exception e)
			{
				// A redirect to the same address keeps its own reason; a failure while writing the
				// file, such as a full store or a cut connection, is reported as InvalidFile.
				SafeSetStatus("Download failed.");
				OnDownloadCompleted(new WebRequestClientEventArgs(true, e as FailedToDownloadException ?? new FailedToDownloadException(DownloadError.InvalidFile)));
			}
		}
	}
}
