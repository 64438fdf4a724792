/*
 * Exception carrying one DownloadError value, fixed at construction; no message is passed to the
 * base.
 */
using System;

namespace Eltenia.Net
{
	public class FailedToDownloadException : Exception
	{
		public DownloadError DownloadError { get; private set; }

		public FailedToDownloadException(DownloadError downloadError)
		{
			this.DownloadError = downloadError;
		}
	}
}
