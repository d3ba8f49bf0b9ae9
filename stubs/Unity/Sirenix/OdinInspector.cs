// Stand-in for Odin Inspector (namespace Sirenix.OdinInspector): SerializedMonoBehaviour is a
// MonoBehaviour whose dictionaries and other fields Unity cannot serialize are kept by Odin; here
// fields live in memory anyway, so it is a plain MonoBehaviour.
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public abstract class SerializedMonoBehaviour : MonoBehaviour { }
}
