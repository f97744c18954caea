// Part of the start (stubs/Player): the scene objects of the world's events, which the scenes are
// not written to hold. The world gets the storm, the AFK watch in the tutorial, the opportunities
// (with their manager), the leaderboard pages, the clan and party members' positions and the
// session's stats, and the entity picker on the world cursor; the in-game interface gets the
// server's popup with options.
using UnityEngine;
using static Player.SceneObjects;

namespace Player
{
    public static class WorldEventScenes
    {
        public static void World()
        {
            foreach (var name in new[] { "SandStorm", "AfkManager", "OpportunitiesEvents", "DataServiceStatistics", "PositionTrackerManager", "SessionStats" })
            {
                Script(Obj(name), name);
            }
            // the entity picker sits on the world cursor: CALL_TARGET calls what is under it
            var cursor = GameObject.Find("Cursor");
            var picker = GameObject.Find("RaycastToEntity");
            if (cursor != null && picker != null && picker.transform.parent == null)
            {
                picker.transform.SetParent(cursor.transform, false);
            }
        }

        /// <summary>
        /// The server's popups with options: a button per option, made from the Option template.
        /// The console reports it as a popup.
        /// </summary>
        public static void IngameUI(Transform canvas)
        {
            var options = Obj("PopupOptions", canvas);
            var optionsScript = Script(options, "UnityUIPopupOptions");
            Set(optionsScript, "Title", Label("Title", options.transform));
            Set(optionsScript, "Textbox", Label("Text", options.transform));
            Set(optionsScript, "AreaButtons", Obj("Options", options.transform));
            Set(optionsScript, "ButtonTemplate", GameObject.MakePrefab(Btn("Option", null).gameObject));
            if (optionsScript != null)
            {
                Scenes.Popups.Add(options);
            }
        }
    }
}
