/*
 * Brings the stored ROM list in line with the files in isolated storage. It makes sure the sav and
 * roms folders exist and drops list entries whose file is gone. It then adds an entry for each
 * file in roms that the list lacks. Zip entries are never checked for removal.
 */
namespace vneslightmangopublic1.DB
{
    using System;
	using System.Collections.Generic;
	using System.IO;
	using System.IO.IsolatedStorage;

    public class IsolatedStorageRomChecker
    {
        public void Check()
        {
                using (var fileSys = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    fileSys.CreateDirectoryIfNotExists("sav");

                    if (!fileSys.DirectoryExists("roms"))
                    {
                        fileSys.CreateDirectory("roms");
                        // A freshly created roms folder holds no files, so there is nothing to
                        // reconcile.
                        return;
                    }

					// Check for removed files
					var removed = new List<NesEntry>();

                    // Holds the file names of entries whose file still exists; the add pass below
                    // compares directory names against these names alone.
                    var inDb = new List<string>();

                    var persistedData = App.Locator.NESEntriesCache;
                    foreach (var entry in persistedData.DataCollection)
					{
                        if (entry.Type == "Zip")
							continue;
                        if (!fileSys.FileExists(entry.FullPath))
						{
							removed.Add(entry);
						}
                        else
                            inDb.Add(entry.FileName);
					}

					// RemoveRange and AddRange are called only when their list has at least one
					// entry.
					if (removed.Count > 0)
                        persistedData.RemoveRange(removed);

					// Check for new ROMs
                    string[] fileNames = fileSys.GetFileNames("roms/*");
					{
						var added = new List<NesEntry>();

						foreach (var fileName in fileNames)
						{
							// Make sure the rom is not already in the database!
                            if (inDb.Contains(fileName))
								continue;

							added.Add(new NesEntry
							          	{
							          		FileName = fileName,
                                            FullPath = NesEntry.GetFullPath(fileName),
							          		Type = "IsoFile",
							          		PlayCount = 0,
                                            ShortName = NesEntry.GetShortName(fileName),
                                            OriginalShortName = NesEntry.GetShortName(fileName)
							          	});
						}

						if(added.Count > 0)
                            persistedData.AddRange(added);
					}
				}
        }
    }
}
