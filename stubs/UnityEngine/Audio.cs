// Stand-in for Unity's audio: sources keep what they play and at which volume; nothing is heard (the device's).
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioListener : Behaviour
    {
    }
}
