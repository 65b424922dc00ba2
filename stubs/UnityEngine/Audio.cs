// Stand-in for Unity's audio: clips and the listener exist as the game names them; nothing is heard (the device's).
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioListener : Behaviour
    {
    }
}
