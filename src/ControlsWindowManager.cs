/*
 * Toggles a single controls window on "cmd.controls" and keeps CameraLock in step with the input
 * configuration. CameraLock is copied from InputManager at Start and again on "input.loaded".
 * SetCameraLock pushes changes the other way: it broadcasts the new value, writes it into the
 * config and saves.
 */
using TalGameCommon.Utils;
using UnityEngine;

public class ControlsWindowManager : UKUnitySingletonManuallyCreated<ControlsWindowManager>
{
    public string LangControls;
    public string LangHelp;

    private UnityUIWindow controlWindow;
    public bool CameraLock;

    public bool IsControlsOpen
    {
        get
        {
            return this.controlWindow != null && this.controlWindow.gameObject != null;
        }
    }

    void Start()
    {
        UKMessenger.AddListener( "cmd.controls", this.gameObject, () =>
        {
            this.ToggleControls();
        } );

        // InputManager may be missing or not yet loaded at Start, so the value is read again
        // whenever input finishes loading. The direct read below covers the case where it is
        // already there.
        UKMessenger.AddListener( "input.loaded", ( gameObject ), delegate
        {
            if ( UKUnitySingletonManuallyCreated<InputManager>.Instance != null )
            {
                CameraLock = UKUnitySingletonManuallyCreated<InputManager>.Instance.Config.CameraLock;
            }
        } );

        if ( UKUnitySingletonManuallyCreated<InputManager>.Instance != null )
        {
            CameraLock = UKUnitySingletonManuallyCreated<InputManager>.Instance.Config.CameraLock;
        }
    }

    public void ToggleControls()
    {
        if ( this.IsControlsOpen )
        {
            this.CloseControls();
            return;
        }
        else
        {
            this.OpenControls();
        }
    }


    public void SetCameraLock(bool locked)
    {
        // Passing the current value does nothing, so no broadcast or save happens. This method
        // assumes an InputManager instance exists.
        if ( locked != CameraLock )
        {
            CameraLock = locked;
            UKMessenger.Broadcast( "camfocus.set", locked );
            UKUnitySingletonManuallyCreated<InputManager>.Instance.Config.CameraLock = locked;
            UKUnitySingletonManuallyCreated<InputManager>.Instance.SaveAndBindCustom();
        }
    }

    void Window_EvClose( UnityUIWindow window )
    {
        UnityUIControls skillsWidget = window.GetComponent<UnityUIControls>();
        // Close events from windows without a UnityUIControls component are ignored.
        if ( skillsWidget == null ) return;
        controlWindow = null;
    }

    public void CloseControls()
    {
        // The early return means the try block only runs with a non-null reference; the finally
        // still clears the field if Close throws.
        if ( controlWindow == null )
        {
            return;
        }
        try
        {
            controlWindow.EvClose -= Window_EvClose;
            controlWindow.Close();
        }
        catch
        {

        }
        finally
        {
            controlWindow = null;
        }
    }

    public void OpenControls()
    {
        // Closing any existing window first keeps at most one controls window.
        this.CloseControls();

        GameObject controls = GameObject.Instantiate( UKUnitySingletonManuallyCreated<UnityUITemplates>.Instance.GetByName( "Controls" ) );
        UnityUIProperties props = controls.GetComponent<UnityUIProperties>();
        UnityUIWindow window = UKUnitySingletonManuallyCreated<UnityUIWindowManager>.Instance.CreateWindow( props, Tr._( this.LangControls ), null, Tr._( this.LangHelp ), "WindowDefault", controls, "controls" );

        this.controlWindow = window;
        window.EvClose += this.Window_EvClose;
        window.SetTitle( Tr._( this.LangControls ) );
    }
}
