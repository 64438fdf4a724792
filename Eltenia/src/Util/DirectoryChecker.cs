/*
 * Makes sure five fixed folders exist in the application's isolated storage, creating only the
 * missing ones, so calling it again changes nothing.
 */
using System.IO.IsolatedStorage;

namespace Eltenia.Util
{
	public class DirectoryChecker
	{
		public void Check()
		{
			using (var store = IsolatedStorageFile.GetUserStoreForApplication())
			{
				string[] directories = new string[]
					{ 
						"temp",
						"roms",
						"sav",
						"archivetemp",
						"thumb"
					};

				foreach (var dir in directories)
				{
					if (!store.DirectoryExists(dir))
					{
						store.CreateDirectory(dir);
					}
				}
			}
		}
	}
}
