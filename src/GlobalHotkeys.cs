/*
 * Turns key presses into global actions each frame (screenshots, the feedback form, disconnecting,
 * the fullscreen toggle and debug panels), and at Start registers developer toggles and commands
 * with DevTools. Most checks go through InKeyBodyAndNotInRebindingMode, so these hotkeys do
 * nothing while keys are being rebound or before the input managers exist. Several actions only
 * broadcast named messages through UKMessenger or send console commands through InGameState and
 * leave the work to their listeners.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

using System.Net.Sockets;
using TalGameCommon;
using PrilaRia;

using Resolution = UnityEngine.Resolution;
public class GlobalHotkeys : UKUnitySingletonManuallyCreated<GlobalHotkeys>
{
    void Start(){
        if(DevTools.Instance != null){
            GameObject ui = null;
            // The ui variable is captured by this closure, so the object found on the first toggle
            // is remembered across later calls.
            DevTools.Instance.RegisterToggle("show ui", true, gameObject, (bool v)=>{
                // Find skips inactive objects: the UI found when hiding it is kept to show it again.
                if(ui == null) ui = GameObject.Find("UnityUI");
                ui.SetActive(v);
            });
            DevTools.Instance.RegisterToggle("y flip", false, gameObject, (bool v)=>{
                var fow = FindObjectOfType<FOWEffect>();
                if(fow != null){
                    log.Info("yflip");
                    fow.YFlip = v;
                }
            });
            DevTools.Instance.RegisterToggle("fow", true, gameObject, (bool v)=>{
                var fow = FindObjectOfType<FOWEffect>();
                if(fow != null){
                    fow.enabled = v;
                }
            });
            DevTools.Instance.RegisterToggle("debug", true, gameObject, (bool v)=>{
                UKDebug.IsDebugVisible = v;
            });
            DevTools.Instance.RegisterToggle("shadows", true, gameObject, (bool v)=>{
                var shadowPostPro = FindObjectOfType<ShadowCameraPostPro>();
                if(shadowPostPro != null){
                    log.Info("shadows");
                    shadowPostPro.enabled = v;
                }
            });
            // The command goes to the entity of the local player's body, so it needs
            // LocalControlled to have a body when run.
            DevTools.Instance.RegisterCommand("skip tutorial", gameObject, ()=>{
                var body = LocalControlled.Instance.GetBody();
                InGameState.Instance.SendEntityContextCommand(Game.Instance, body.Id, "skip_tutorial");
            });
            DevTools.Instance.RegisterCommand("debug collision", gameObject, ()=>{
                InGameState.Instance.DeferredSendConsoleCommand(Game.Instance, "debug collision");
            });
            DevTools.Instance.RegisterCommand("debug pathfinding", gameObject, ()=>{
                InGameState.Instance.DeferredSendConsoleCommand(Game.Instance, "debug pathfinding");
            });
            DevTools.Instance.RegisterCommand("debug path_ai", gameObject, ()=>{
                InGameState.Instance.DeferredSendConsoleCommand(Game.Instance, "debug path_ai");
            });
            DevTools.Instance.RegisterCommand("clear caches", gameObject, ()=>{
                UKMessenger.Broadcast("debug.clear_caches");
            });
            }
            
        // Registered even when DevTools is missing, so teleport requests from other code still
        // reach the game as a console command, e.g. (10, 20) sends "teleport 10 20".
        UKMessenger.AddListener<int,int>("admin.teleport.to", gameObject, (x, y) => {
            InGameState.Instance.DeferredSendConsoleCommand(Game.Instance, $"teleport {x} {y}");
        });
    }

    /// <summary>
    /// Returns false while either manager is missing, which lets Update run safely before input is
    /// set up.
    /// </summary>
    private bool InKeyBodyAndNotInRebindingMode(InputManager.Button button)
    {
        if (InputManager.Instance == null || InputMode.Instance == null)
        {
            return false;
        }
        return InputManager.Instance.ButtonDown(button) && !InputMode.Instance.IsRebindingKeys;
    }

    void Update(){        
        // A screenshot needs Left Shift held while the screenshot button goes down.
        if(Input.GetKey(KeyCode.LeftShift) && InKeyBodyAndNotInRebindingMode(InputManager.Button.SCREENSHOT)) {
            UKScreenshot.TakeAndStoreIntoFolder(FindScreenshotPath());
        }
        if(InKeyBodyAndNotInRebindingMode(InputManager.Button.BUG_REPORT)) {
            if (UnityUIFeedback.Instance.IsOpen) {
                UnityUIFeedback.Instance.Close();
            }
            else {
                // Both callbacks open the form, so it is shown whichever one TakeScreenshot
                // invokes.
                PostFeedback.TakeScreenshot(this, () => UnityUIFeedback.Instance.Show(), () => UnityUIFeedback.Instance.Show());
            }
        }
        if (InKeyBodyAndNotInRebindingMode(InputManager.Button.DISCONNECT)) {
            if (Session.Instance != null) {
                Session.Instance.Disconnect();
            }
            log.Info("disconnect");
        }
        if (InKeyBodyAndNotInRebindingMode(InputManager.Button.TOGGLE_FULLSCREEN)) {
            log.Info("fullscreen");
            if (Screen.fullScreen) {
                // Leaving fullscreen always drops to a fixed 1024x768 window.
                Screen.SetResolution(1024, 768, false);
            }
            else {
                // Chooses the resolution with the largest pixel area, e.g. 1920x1080 (2,073,600)
                // over 1280x720 (921,600).
                var res = Screen.resolutions.OrderByDescending(it => it.width * it.height).First();
                Screen.SetResolution(res.width, res.height, true);
            }
        }

        // Developer-only Alt+digit hotkeys that broadcast show/hide messages.
        if(NewSession.IsDevStuffEnabled()) {
            if(Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.Alpha1)) {
                UKMessenger.Broadcast("showhide.toggle.1");
            }
            if(Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.Alpha2)) {
                UKMessenger.Broadcast("showhide.toggle.2");
            }
            if(Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.Alpha3)) {
                UKMessenger.Broadcast("showhide.toggle.3");
            }
            if(Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.Alpha5)) {
                UKMessenger.Broadcast("localhud.toggle");
            }
            if(Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.Alpha6)) {
                UKMessenger.Broadcast("localcollision.toggle");
            }
            if(Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.Alpha7)) {
                UKMessenger.Broadcast("mousecursor.toggle");
            }
            if(Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.Alpha8)) {
                UKMessenger.Broadcast("fow.fov360.toggle");
            }
            // Alt+9 sends all seven messages at once, so each listener flips its own state rather
            // than all being set to one value.
            if(Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.Alpha9)) {
                UKMessenger.Broadcast("showhide.toggle.1");
                UKMessenger.Broadcast("showhide.toggle.2");
                UKMessenger.Broadcast("showhide.toggle.3");
                UKMessenger.Broadcast("localhud.toggle");
                UKMessenger.Broadcast("localcollision.toggle");
                UKMessenger.Broadcast("mousecursor.toggle");
                UKMessenger.Broadcast("fow.fov360.toggle");
            }
        }

        // With Left Shift the ping button flips the network debug panel, without it the
        // performance panel; both need dev stuff enabled, otherwise the button does nothing here.
        if (InKeyBodyAndNotInRebindingMode(InputManager.Button.TOGGLE_PING)) {
            if(Input.GetKey(KeyCode.LeftShift) && NewSession.IsDevStuffEnabled()) {
                var debug =FindObjectOfType<NetworkDebugGui>();
                if(debug != null) {
                    log.Info("network debug gui");
                    debug.IsVisible = !debug.IsVisible;
                }
            }
            else if(NewSession.IsDevStuffEnabled()) {
                var d = FindObjectOfType<UnityUIPerformanceStats>();
                if(d != null) {
                    log.Info("performance gui");
                    d.IsVisible = !d.IsVisible;
                }
            }
        }
        
    }

    /// <summary>
    /// Returns the first folder that exists, in this order: a Screenshots folder two levels above
    /// the data path, then Screenshots under the persistent data path, then the persistent data
    /// path itself.
    /// </summary>
    private string FindScreenshotPath() {
        var paths = new List<string> { Path.Combine(Application.dataPath, "../../Screenshots"),
        Path.Combine(Application.persistentDataPath, "Screenshots"), Application.persistentDataPath};
        foreach (var path in paths) {
            if(Directory.Exists(path)) {
                return path;
            }
        }
        return Application.persistentDataPath;
    }

    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(GlobalHotkeys));
}
