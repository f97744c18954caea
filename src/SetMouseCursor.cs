/*
 * Singleton that sets the cursor from a named list of textures, with a hidden mode that swaps in
 * TextureHidden. SetCursorTo skips the work when both the name and the hidden flag match the last
 * applied values, and unknown names fall back to the default cursor. Message listeners toggle
 * hidden mode and reset to a visible default cursor when the InGame state is left.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SetMouseCursor : UKUnitySingletonManuallyCreated<SetMouseCursor> {

    [Serializable]
    public struct CursorInfo {
        public string Name;
        public Vector2 HotspotDisplacement;
        public Texture2D Texture;
    }

    public Texture2D TextureHidden;
    public bool IsHidden;

    public List<CursorInfo> Cursors;

    string currentCursorName;
    bool currentIsHidden;


    void Start() {
        // Reapplies the current name; the changed hidden flag gets past SetCursorTo's early
        // return.
        UKMessenger.AddListener("mousecursor.toggle", this.gameObject, () => {
            this.IsHidden = !this.IsHidden;
            this.SetCursorTo(this.currentCursorName);
        });
        UKMessenger.AddListener<PrilaRia.GameState>("state.leave", this.gameObject, (PrilaRia.GameState gameState) => {
            if (gameState == PrilaRia.GameState.InGame) {
                this.IsHidden = false;
                // Clearing the remembered name makes the next SetCursorTo call apply, whatever
                // name it gets.
                this.currentCursorName = null;
                this.SetCursorToDefault();
            }
        });
    }

    /// <summary>
    /// Returns the first entry with a matching name, or null when none matches.
    /// </summary>
    public CursorInfo? FindCursorInfo(string name) {
        foreach (var ci in this.Cursors) {
            if (ci.Name == name) {
                return ci;
            }
        }
        return null;
    }

    public void SetCursorTo(string name) {
        if (currentCursorName == name && currentIsHidden == IsHidden) {
            return;
        }
        currentCursorName = name;
        currentIsHidden = IsHidden;

        CursorInfo? info = this.FindCursorInfo(name);
        if (info.HasValue) {
            // The hotspot is measured from the texture's centre: a 32x32 texture with displacement
            // (0, -4) gives (16, 12).
            Vector2 midCenter = new Vector2(info.Value.Texture.width / 2f, info.Value.Texture.height / 2f);
            Cursor.SetCursor(IsHidden ? this.TextureHidden : info.Value.Texture, midCenter + info.Value.HotspotDisplacement, CursorMode.Auto);
        } else {
            this.SetCursorToDefault();
        }
    }

    public void SetCursorToDefault() {
        // A null texture restores the system cursor; in hidden mode TextureHidden is used with its
        // hotspot at the corner.
        Cursor.SetCursor(IsHidden ? TextureHidden : null, Vector2.zero, CursorMode.ForceSoftware);
    }
}
