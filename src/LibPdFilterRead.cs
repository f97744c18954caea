/*
 * Runs a libpd patch inside Unity's audio filter callback. `Awake` opens libpd audio and loads the
 * patch. From then on, `OnAudioFilterRead` processes each audio buffer in place. On quit, the
 * patch is closed and libpd released.
 */
using LibPDBinding;
using UnityEngine;
 
public class LibPdFilterRead : MonoBehaviour
{   
	private string nameOfPatch = "randomOsc.pd";      
	/// <summary>
	/// Handle returned by `OpenPatch`, kept so the patch can be closed on quit.
	/// </summary>
	private int SPatch;
    private bool islibpdready;
    private int numberOfTicks;
    	
	void Awake() 
	{
        PluginUtils.ResolvePath();
        LibPD.Print+=ReceivePrint;  

        // The patch is loaded only when `openPd` returned 0. Otherwise an error is logged and
        // processing stays off.
        if(!islibpdready)
		{
			if(openPd() == 0)
			{
				SPatch = loadPatch(nameOfPatch);
				LibPD.ComputeAudio(true);
			}
			else
			{
				Debug.LogError("Error opening libpd");
			}
		}
	}

    public void OnAudioFilterRead( float[] data, int channels ) 
	{	
		// Runs on the audio thread, so it depends only on the ready flag set during `Awake`.
		if(islibpdready)
		{	
			LibPD.Process( numberOfTicks, data, data ) ;              
		}
	}
		
	void OnApplicationQuit() 
	{
        islibpdready = false;
        LibPD.Print -= ReceivePrint;
        closePatch(SPatch);
        LibPD.Release();         
    }
		
    public void OnDestroy() 
	{
	}

    public int loadPatch( string patchName )
    {        
        // Patches are read from the `PdAssets` folder under streaming assets.
        string fileApath=Application.streamingAssetsPath+"/PdAssets/"+patchName;        
        Debug.Log("Loading patch:"+fileApath);
        return LibPD.OpenPatch(fileApath); 
    }

	public int openPd()
	{        
		int buffersize;
        int numberticks;
        AudioSettings.GetDSPBufferSize(out buffersize,out numberticks);
        // Ticks per buffer: a 1024-sample DSP buffer with a block size of 64 gives 16.
        numberOfTicks=(int)(buffersize/LibPD.BlockSize);

        int samplerate = AudioSettings.outputSampleRate;  // use same sample rate as Unity       

        // Audio must be opened, with two inputs and two outputs, before a patch is loaded.
        int r = LibPD.OpenAudio(2,2,samplerate); //before patch opening	              
        if(r==0)
        {
            islibpdready=true;
        }
        return r;
	}

	void ReceivePrint(string msg)
	{
        Debug.Log("print:"+msg);
    }
    
    public bool closePatch(int patchHandle)
    {
        return LibPD.ClosePatch(patchHandle);        
    }
}
