/*
 * Sets up the key bindings of the sibling InputManager when the component starts. If the JSON file
 * exists under the persistent data path, only the buttons it names are bound. If the file is
 * missing or reading it throws, defaults are bound and the custom bindings are loaded and applied,
 * in that order.
 */
using System;
using System.IO;
using Boomlagoon.JSON;
using UnityEngine;

using System.Net.Sockets;
using System.Text;
using TalGameCommon;
/// <summary>
/// Start calls GetComponent for an InputManager, which this attribute keeps on the same object.
/// </summary>
[RequireComponent (typeof (InputManager))]
public class InputConfigReader : MonoBehaviour {
	public string ConfigFileName = "input.json";	
	private InputManager im;

	void Start(){
		im = GetComponent<InputManager>();
		try{
			var p = Path.Combine(Application.persistentDataPath, ConfigFileName);
			if(log.IsInfoEnabled)
				log.InfoFormat("loading input config from {0}", p);
			// The return skips BindDefaults, so buttons absent from the file get no binding here.
			if(File.Exists(p)){
				ParseInputJson(File.ReadAllText(p));
				return;
			}

			// no file found, use default on first time
			if(log.IsInfoEnabled)
				log.InfoFormat("no input config -> default");
			im.BindDefaults();
			im.LoadCustom();
			im.BindCustom();
		}catch(Exception e){
			if(log.IsErrorEnabled)
				log.ErrorFormat("failed to load input config: {0}", e.Message);
			im.BindDefaults();
			im.LoadCustom();
			im.BindCustom();
		}
	}

	/// <summary>
	/// Keys must match Button names exactly, with values like "KeyCode.F12" or "MouseButton.1". A
	/// bad entry is logged and skipped without stopping the others, but JSON that fails to parse
	/// throws to the catch in Start.
	/// </summary>
	private void ParseInputJson(string json){
		var jo = JSONObject.Parse(json);
		
		foreach (InputManager.Button button in Enum.GetValues(typeof(InputManager.Button)))
        {                       
            var name = Enum.GetName(typeof(InputManager.Button), button);
            if (jo.ContainsKey(name))
            {
                var value = jo.GetString(name);

                if (value.StartsWith("KeyCode."))
                {
                    try
                    {
                        // Enum.Parse is case-sensitive, so "KeyCode.f12" throws and is logged.
                        var keyCode = (KeyCode)Enum.Parse(typeof(KeyCode), value.Substring("KeyCode.".Length));                        
                        im.BindToKey(button, keyCode);
                    }
                    catch (Exception e)
                    {
                        if (log.IsErrorEnabled)
                            log.ErrorFormat("error parsing button {0} with key {1}: {2}", name, value, e.Message);
                    }
                }

                if (value.StartsWith("MouseButton."))
                {
                    try
                    {
                        // Numbers 0 to 4 map to Mouse0 through Mouse4; "MouseButton.1" binds
                        // Mouse1, while other integers parse but bind nothing.
                        var mouseButton = Int32.Parse(value.Substring("MouseButton.".Length));
						if (mouseButton == 0) { im.BindToKey(button, KeyCode.Mouse0); }
                        if (mouseButton == 1) { im.BindToKey(button, KeyCode.Mouse1); }
                        if (mouseButton == 2) { im.BindToKey(button, KeyCode.Mouse2); }
                        if (mouseButton == 3) { im.BindToKey(button, KeyCode.Mouse3); }
                        if (mouseButton == 4) { im.BindToKey(button, KeyCode.Mouse4); }
                    }
                    catch (Exception e)
                    {
                        if (log.IsErrorEnabled)
                            log.ErrorFormat("error parsing button {0} with mousebutton {1}: {2}", name, value, e.Message);
                    }
                }
            }
        }
	}

	private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(InputConfigReader));
}
