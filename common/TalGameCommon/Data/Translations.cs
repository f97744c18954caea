using System.Collections.Generic;
using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// Translated texts by translation key, e.g. "INGAME_UI.YES" to "Yes".
    /// </summary>
    [ProtoContract]
    public class Translations
    {
        [ProtoMember(1)]
        public Dictionary<string, string> KeyTextMap;
    }
}
