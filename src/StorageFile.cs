/*
 * Stores text and binary files in a basePath folder inside Application.persistentDataPath. Every
 * file name is flattened by replacing slashes, backslashes and ".." with underscores, so each file
 * lands directly in that folder. CheckIfWorking tests the setup by writing, reading back and
 * deleting a probe file.
 */
using UnityEngine;
using System.IO;
using log4net;

public class StorageFile : IStorage
{
	static readonly ILog log = LogManager.GetLogger (typeof(StorageFile));
	string basePath;

	public StorageFile (string basePath)
	{
		this.basePath = basePath;

		if(log.IsInfoEnabled) {
			log.InfoFormat("StorageFile with path: {0}", GetCompletePath(""));
		}
	}

	string GetCompletePath (string file)
	{
		// Example: "a/b..c" becomes "a_b..c" and then "a_b_c".
		string sanitizedFile = file.Replace ("/", "_").Replace ("..", "_").Replace("\\", "_");
		return Path.Combine (Path.Combine (Application.persistentDataPath, this.basePath), sanitizedFile);
	}

	#region IStorage implementation
	public void SaveBinary (string file, byte[] buffer)
	{
		string completePath = this.GetCompletePath (file);
		string folderPath = Path.GetDirectoryName(completePath);
		// The folder is created on the first save; CreateDirectory also builds any missing parent
		// folders.
		if (Directory.Exists(folderPath) == false) {
			Directory.CreateDirectory(folderPath);
		}
		File.WriteAllBytes (completePath, buffer);
	}

	public byte[] LoadBinary (string file)
	{
		return File.ReadAllBytes (this.GetCompletePath (file));
	}

	public void SaveText (string file, string text)
	{
		string completePath = this.GetCompletePath (file);
		Directory.CreateDirectory(Path.GetDirectoryName(completePath));
		File.WriteAllText (completePath, text);
	}

	public string LoadText (string file)
	{
		return File.ReadAllText (this.GetCompletePath (file));
	}

	public bool Exists (string file)
	{
		return File.Exists (this.GetCompletePath (file));
	}

	public void Delete (string file)
	{
		File.Delete (this.GetCompletePath (file));
	}
	
	public bool CheckIfWorking() {
		try {
			this.SaveText("_write_check_", "_write_check_");
			// Any exception or mismatch reports false; the probe file stays in place when the
			// content differs.
			if (this.LoadText("_write_check_") != "_write_check_") {
				return false;
			}

            this.Delete("_write_check_");
			return true;
		} catch {
			return false;
		}
	}

	public string UserReadableLocation() {
		return Path.Combine (Application.persistentDataPath, this.basePath);
	}
	#endregion
}
