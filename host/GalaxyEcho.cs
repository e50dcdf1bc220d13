// Host plumbing (not part of the game or of Unity): on the GalaxyUI view, logs what the map shows
// changing, for a script's reader: the unlock line's moves ("Map: UnlockLine 300 -> 446") and each
// node's new state ("Map: Challenge02 locked -> unlocked", "Map: Talk00 hidden -> unlocked").
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public class GalaxyEcho : MonoBehaviour
    {
        readonly Dictionary<Object, string> states = new Dictionary<Object, string>();
        float movedFrom = float.NaN, lastReady;

        void LateUpdate()
        {
            var galaxy = GetComponent<GalaxyUIController>();
            var line = galaxy.unlockLineRef.GetComponent<UnlockLine>();
            float offset = ((RectTransform)line.transform).anchoredPosition.x;
            if (!line.ready && float.IsNaN(movedFrom)) movedFrom = lastReady;
            if (line.ready && !float.IsNaN(movedFrom))
            {
                if (offset != movedFrom) Debug.Log(string.Format("Map: UnlockLine {0:0} -> {1:0}", movedFrom, offset));
                movedFrom = float.NaN;
            }
            if (line.ready) lastReady = offset;

            foreach (KeyValuePair<int, ChallengeControl> node in galaxy.challengeControls)
                Note(node.Value, string.Format("Challenge{0:00}", node.Key), node.Value.buttonState.ToString());
            foreach (MiscControl node in galaxy.miscControls)
                Note(node, string.Format(node.controlType == MiscControl.ControlType.TalkNode ? "Talk{0:00}" : "File{0:00}", node.id), node.state.ToString());
        }

        void Note(Object node, string name, string state)
        {
            if (states.TryGetValue(node, out string was) && was != state)
                Debug.Log("Map: " + name + " " + was + " -> " + state);
            states[node] = state;
        }
    }
}
