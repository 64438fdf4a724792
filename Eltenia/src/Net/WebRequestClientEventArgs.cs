/*
 * Event data pairing an Error flag with an optional FailedToDownloadException; RomDownloader
 * passes false and null on success, and true with an exception on each failure.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Threading;

namespace Eltenia.Net
{
	public class WebRequestClientEventArgs : EventArgs
	{
		public bool Error { get; private set; }

		public FailedToDownloadException Exception { get; private set; }

		public WebRequestClientEventArgs(bool error, FailedToDownloadException exception)
		{
			Error = error;
			Exception = exception;
		}
	}
}
