using UnityEngine;

/// <summary>
/// Interface for any type of file storage.
/// </summary>
public interface IStorage
{
    /// <summary>
    /// Checks if it is OK to use this storage.
    /// </summary>
    /// <returns><c>true</c> if this instance is working; otherwise, <c>false</c>.</returns>
    bool CheckIfWorking();

    /// <summary>
    /// Saves the buffer into the given file.
    /// </summary>
    /// <param name="file">Filename to write into.</param>
    /// <param name="buffer">Bytes to write into the file.</param>
    void SaveBinary(string file, byte[] buffer);

    /// <summary>
    /// Loads the given file as bytes.
    /// </summary>
    /// <param name="file">Filename to load.</param>
    /// <returns>Loaded bytes.</returns>
    byte[] LoadBinary(string file);

    /// <summary>
    /// Saves the given text into file as UTF8 text.
    /// </summary>
    /// <param name="file">Filename to write into.</param>
    /// <param name="text">Text to write.</param>
    void SaveText(string file, string text);

    /// <summary>
    /// Loads the given file as text.
    /// </summary>
    /// <param name="file">Filename to load.</param>
    /// <returns>Loaded text.</returns>
    string LoadText(string file);

    /// <summary>
    /// Does the given file exists?
    /// </summary>
    /// <param name="file">Filename to check for existance.</param>
    /// <returns><c>true</c> if exists; otherwise, <c>false</c>.</returns>
    bool Exists(string file);

    /// <summary>
    /// Deletes the given file.
    /// </summary>
    /// <param name="file">Name of the file to delete.</param>
    void Delete(string file);

    /// <summary>
    /// Returns a descriptive textual name for the user to specify
    /// observed location.
    /// </summary>
    /// <returns>The readable location.</returns>
    string UserReadableLocation();
}
