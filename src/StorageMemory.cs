/*
 * Keeps storage files in an in-process dictionary, so its contents last only as long as this
 * object. Binary data is held as Base64 text, so binary and text files share one string map and
 * one key scheme.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class StorageMemory : IStorage
{
	Dictionary<string, string> data = new Dictionary<string, string>();

	/// <summary>
	/// Flattens separators and dots to underscores, so 'a/b.txt' and 'a_b_txt' map to the same key
	/// and overwrite each other.
	/// </summary>
	string GetCompleteKey(string file){
		string key = file;
		key = key.Replace("/", "_").Replace("..", "_").Replace("\\", "_").Replace(".", "_");
		return key;
	}
	
	public void SaveBinary (string file, byte[] buffer){
		string key = GetCompleteKey(file);
		data[key] = Convert.ToBase64String(buffer);
	}
	
	public byte[] LoadBinary (string file){
		string key = GetCompleteKey(file);
		// Throws KeyNotFoundException for a file that was never saved, so call Exists first.
		return Convert.FromBase64String(data[key]);
	}
	
	public void SaveText (string file, string text){
		string key = GetCompleteKey(file);
		data[key] = text;
	}
	
	public string LoadText (string file){
		string key = GetCompleteKey(file);
		return data[key];
	}
	
	public bool Exists (string file){
		string key = GetCompleteKey(file);
		return data.ContainsKey(key);
	}
	
	public void Delete (string file){
		string key = GetCompleteKey(file);
		data.Remove(key);
	}
	
	/// <summary>
	/// Writes, reads back and deletes a probe entry, and returns false on a mismatch or on any
	/// exception.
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
		return "MEMORY";
	}
}
