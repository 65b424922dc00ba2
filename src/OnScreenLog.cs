using UnityEngine;

// The log shown over the screen. Its one caller (Singleton.cs) keeps a field of this type and uses no member of it,
// so it has none.
public class OnScreenLog : MonoBehaviour
{
}
