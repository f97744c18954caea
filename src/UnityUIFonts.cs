/*
 * Looks fonts up by name in Fonts, skipping null entries and returning Fallback when nothing
 * matches; HasSpriteByName reports whether a font of that name exists.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UnityUIFonts : UKUnitySingletonManuallyCreated<UnityUIFonts>
{
    public List<Font> Fonts;
    public Font Fallback;
    
    public Font GetByName(string name)
    {
        var f = Fonts.FirstOrDefault(it => it != null && it.name == name);
        return f != null ? f : Fallback;
    }
    
    public bool HasSpriteByName(string name)
    {
        return Fonts.Any(it => it != null && it.name == name);
    }
}
