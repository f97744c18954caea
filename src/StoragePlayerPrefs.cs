/*
 * Implements storage on Unity PlayerPrefs, prefixing every key so that instances with different
 * prefixes keep separate entries in one store.
 */
using UnityEngine;
using System;

public class StoragePlayerPrefs : IStorage
{
	string prefix;
	public StoragePlayerPrefs(string prefix){
		this.prefix = prefix;
	}

	/// <summary>
	/// '..' is replaced before '.', so 'a/../b.c' becomes 'a_.._b.c', then 'a___b.c', then
	/// 'a___b_c', and the prefix goes in front.
	/// </summary>
	string GetCompleteKey(string file){
		string key = file;
		key = key.Replace("/", "_").Replace("..", "_").Replace("\\", "_").Replace(".", "_");
		return prefix + key;
	}
	
	public void SaveBinary (string file, byte[] buffer){
		// Bytes are kept as a UTF-8-decoded string, and LoadBinary encodes that string back with
		// UTF-8.
		PlayerPrefs.SetString(GetCompleteKey(file), System.Text.Encoding.UTF8.GetString(buffer));
	}
	
	public byte[] LoadBinary (string file){
		string key = GetCompleteKey(file);
		return System.Text.Encoding.UTF8.GetBytes(PlayerPrefs.GetString(key));
	}
	
	public void SaveText (string file, string text){
		PlayerPrefs.SetString(GetCompleteKey(file), text);
	}
	
	public string LoadText (string file){
		// PlayerPrefs gives an empty string for a missing key, so unlike the memory store this
		// does not throw.
		return PlayerPrefs.GetString(GetCompleteKey(file));
	}
	
	public bool Exists (string file){
		return PlayerPrefs.HasKey(GetCompleteKey(file));
	}
	
	public void Delete (string file){
		PlayerPrefs.DeleteKey(GetCompleteKey(file));
	}
	
	/// <summary>
	/// Returns false if the probe value read back differs or if any step throws.
	/// </summary>
	public bool CheckIfWorking ()
	{
		try {
			SaveText("_write_check_", "_write_check_");
			if(LoadText("_write_check_") != "_write_check_") return false;
			Delete("_write_check_");
		}
		catch {
			return false;
		}
		return true;
	}

	public string UserReadableLocation(){
		return "PLAYERPREFS";
	}
}
