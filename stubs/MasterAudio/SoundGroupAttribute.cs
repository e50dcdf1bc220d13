// Stand-in for Dark Tonic's MasterAudio SoundGroupAttribute (plain re-implementation for the host; not Dark Tonic's code).
using System;

namespace DarkTonic.MasterAudio
{
    // Marks a string field as a sound group name (an inspector drop-down in Unity).
    public class SoundGroupAttribute : Attribute
    {
    }
}
