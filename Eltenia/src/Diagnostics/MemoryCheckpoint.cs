/*
 * Pairs a text label with a memory-usage number; only code in this assembly can create one.
 */
using Microsoft.Xna.Framework;

namespace Eltenia.Diagnostics
{
	public class MemoryCheckpoint
	{
		internal MemoryCheckpoint(string text, long memoryUsage)
		{
			this.Text = text;
			this.MemoryUsage = memoryUsage;
		}

		public string Text { get; private set; }

		public long MemoryUsage { get; private set; }
	}
}
