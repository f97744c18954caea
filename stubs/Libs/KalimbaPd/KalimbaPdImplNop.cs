// Stand-in for Kalimba's no-op backend: accepts every call and does nothing, for runs without
// Pure Data (the editor, --no-pd).
public class KalimbaPdImplNop : IKalimbaPdImpl
{
	public void Init()
	{
	}

	public void DeInit()
	{
	}

	public void OpenFile( string baseName, string pathName )
	{
	}

	public void SendFloat( float val, string receiver )
	{
	}

	public void SendBangToReceiver( string receiver )
	{
	}
}
