/*
 * Event data holding one Success flag, fixed when the object is built.
 */
using System;

namespace Eltenia.Archive
{
	public class DecompressCompletedEventArgs : EventArgs
	{
		public bool Success { get; private set; }

		public DecompressCompletedEventArgs(bool success)
		{
			Success = success;
		}
	}
}
