/*
 * Opens, closes and toggles a single tabbed clan window, in response to the "cmd.clan" message or
 * to direct calls. OpenClan builds the window with general, recruiting, respect-history and
 * alliance tabs and stores it in clanWindow. CloseClan and the window's close event both clear
 * that field, and IsClanOpen reads it to decide whether a toggle opens or closes.
 * IsClanFinderFocusedOnNextOpen asks for the recruiting tab to be shown the next time the window
 * opens.
 */
using PrilaRia;
using TalGameCommon.Utils;
using UnityEngine;

/// <summary>
/// handles the cmd 'clan' and shows the clan window with tabs
/// the windows currently also have its respective managing logic, so they just need calling
/// </summary>
public class ClanWindowManager : UKUnitySingletonManuallyCreated<ClanWindowManager> {

    public string LangClan;
    public string LangGeneral;
    public string LangClanList;
    public string LangCharacterList;
    public string LangRespectEarned;
    public string LangHelp;
    public string LangAlliance;

    /// <summary>
    /// OpenClan checks the recruiting tab when this is set and then resets it to false, so it
    /// applies to one opening only.
    /// </summary>
    public bool IsClanFinderFocusedOnNextOpen;

    UnityUIWindow clanWindow;

    public bool IsClanOpen
    {
        get
        {
            // Unity's overloaded comparison treats a destroyed GameObject as null, so a destroyed
            // window reads as closed even if the field still holds it.
            return this.clanWindow != null && this.clanWindow.gameObject != null;
        }
    }

    void Start()
    {
        UKMessenger.AddListener( "cmd.clan", this.gameObject, () =>
        {
            this.ToggleClan();
        } );
    }


    public void ToggleClan()
    {
        if ( this.IsClanOpen )
        {
            this.CloseClan();
            return;
        }
        else
        {
            this.OpenClan();
        }
    }

    void Window_EvClose( UnityUIWindow window )
    {
        // Only a window that carries a UnityUIClan component clears the field; close events from
        // other windows leave clanWindow as it is.
        var clanWidget = window.GetComponent<UnityUIClan>();
        if ( clanWidget == null )
            return;

        this.clanWindow = null;
    }

    public void CloseClan()
    {
        // With no window open, clanWindow is null and the dereference throws; the empty catch
        // absorbs that, and the finally clears the field in every case.
        try
        {
            this.clanWindow.EvClose -= this.Window_EvClose;
            this.clanWindow.Close();
        }
        catch
        {

        }
        finally
        {
            this.clanWindow = null;
        }
    }

    public void OpenClan()
    {
        // Without a local controlled body, no window is built and the call returns silently.
        if ( UKUnitySingletonManuallyCreated<LocalControlled>.Instance == null || UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody() == null)
            return;

        // Closing first keeps at most one clan window alive when OpenClan is called while one is
        // already open.
        CloseClan();

        UnityUIWindow window = UKUnitySingletonManuallyCreated< UnityUIWindowManager>.Instance.CreateWindow( null, Tr._( this.LangClan ), Tr._( this.LangHelp ), "WindowDefault", null, "respect" );
        UnityUITabContainer tc = window.Tabs;

        GameObject clanGen = GameObject.Instantiate( UKUnitySingletonManuallyCreated<UnityUITemplates>.Instance.GetByName( "Clan" ) );
        UnityUITab clanGeneralTab = tc.AddTab( "tab_clan_general", Tr._( this.LangGeneral ), clanGen,true );
        UnityUIClan clanGeneralBehaviour = clanGen.GetComponent<UnityUIClan>();
        UnityUIProperties clanGenProps = clanGen.GetComponent<UnityUIProperties>();

        GameObject clanRec = GameObject.Instantiate( UKUnitySingletonManuallyCreated<UnityUITemplates>.Instance.GetByName( "ClanRecruiting" ) );
        UnityUITab clanRecruitingTab = tc.AddTab( "tab_clan_recruiting", Tr._( this.LangClanList ), clanRec );

        GameObject clanResp = GameObject.Instantiate( UKUnitySingletonManuallyCreated<UnityUITemplates>.Instance.GetByName( "ClanRespectEarned" ) );
        tc.AddTab( "tab_clan_respect_history", Tr._( this.LangRespectEarned ), clanResp );


        
        GameObject clanAlliance = GameObject.Instantiate( UKUnitySingletonManuallyCreated<UnityUITemplates>.Instance.GetByName( "ClanAlliance" ) );
        tc.AddTab( "tab_clan_alliance", Tr._( this.LangAlliance ), clanAlliance );

        window.SetProperties( clanGenProps );
        clanGeneralBehaviour.Init();
        window.Tabs = tc;

        this.clanWindow = window;
        window.EvClose += this.Window_EvClose;
        window.SetTitle( Tr._( this.LangClan ) );
        if ( this.IsClanFinderFocusedOnNextOpen )
        {
            clanRecruitingTab.SetChecked( true );
            this.IsClanFinderFocusedOnNextOpen = false;
        }
    }
}
