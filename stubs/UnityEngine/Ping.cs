// Stand-in for Unity's UnityEngine.Ping (plain re-implementation for the host; not Unity's code). It never opens a socket.
using System.Net;

namespace UnityEngine
{
    // Only a loopback address (127.x.x.x, ::1) answers, from the next frame on; any other
    // address stays pending (isDone false), as on an unreachable network.
    public sealed class Ping
    {
        readonly bool loopback;
        readonly int startFrame;

        public Ping(string address)
        {
            ip = address;
            loopback = IPAddress.TryParse(address, out var a) && IPAddress.IsLoopback(a);
            startFrame = Time.frameCount;
            Debug.Log("Ping: " + address + (loopback ? " (loopback, answers next frame)" : " (no network in the stand-in, never answers)"));
        }

        public string ip { get; }
        public bool isDone => loopback && Time.frameCount > startFrame;
    }
}
