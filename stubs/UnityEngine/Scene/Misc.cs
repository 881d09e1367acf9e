// Part of the plain Unity stand-in: stands in for the small types of UnityEngine.Playables, UnityEngine.Events
// and UnityEngine.Assertions (src only names these namespaces).
using System;

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception { }
}
