/// <summary>
/// Creates on first access one shared file storage under the "storage" folder.
/// </summary>
public static class Storage {
    static IStorage instance;

	public static IStorage Instance {
		get { 
			if (instance == null) {
                instance = new StorageFile("storage");
			}

			return instance;
		}
	}
}
