// Stand-in for Rewired's Player: actions by name whose buttons and axes the host sets (HostPress,
// HostHold, HostSetAxis); an action's value is its axis, or 1 while its button is held. Down and up are
// measured against the previous frame; a press lasts one frame. Vibration is kept for its duration on the
// unscaled clock (0: until stopped).
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public sealed class Player
    {
        sealed class Action
        {
            public bool held, pressOnly;
            public float axis, prev;
            public float Value => axis != 0f ? axis : held ? 1f : 0f;
        }

        readonly Dictionary<string, Action> actions = new Dictionary<string, Action>();
        readonly Dictionary<int, (float level, float until)> vibration = new Dictionary<int, (float, float)>();

        internal Player() { }

        Action Get(string name)
        {
            if (!actions.TryGetValue(name, out Action a)) actions[name] = a = new Action();
            return a;
        }

        // Host: the action's button goes down and is held this frame, and comes up the next.
        public void HostPress(string action)
        {
            Action a = Get(action);
            a.held = true;
            a.pressOnly = true;
        }

        public void HostHold(string action, bool held)
        {
            Action a = Get(action);
            a.held = held;
            a.pressOnly = false;
        }

        public void HostSetAxis(string action, float value) => Get(action).axis = value;

        internal void Clear()
        {
            actions.Clear();
            vibration.Clear();
        }

        internal void EndFrame()
        {
            foreach (Action a in actions.Values)
            {
                a.prev = a.Value;
                if (a.pressOnly) a.held = a.pressOnly = false;
            }
        }

        public bool GetButton(string actionName) => Get(actionName).Value != 0f;

        public bool GetButtonDown(string actionName)
        {
            Action a = Get(actionName);
            return a.Value != 0f && a.prev == 0f;
        }

        public bool GetButtonUp(string actionName)
        {
            Action a = Get(actionName);
            return a.Value == 0f && a.prev != 0f;
        }

        public float GetAxis(string actionName) => Get(actionName).Value;

        public float GetAxisRaw(string actionName) => Get(actionName).Value;

        public Vector2 GetAxis2DRaw(string xAxisActionName, string yAxisActionName) =>
            new Vector2(Get(xAxisActionName).Value, Get(yAxisActionName).Value);

        public Vector2 GetAxis2DRawPrev(string xAxisActionName, string yAxisActionName) =>
            new Vector2(Get(xAxisActionName).prev, Get(yAxisActionName).prev);

        public void SetVibration(int motorIndex, float motorLevel, float duration) =>
            vibration[motorIndex] = (motorLevel, duration > 0f ? Time.realtimeSinceStartup + duration : float.MaxValue);

        public void StopVibration() => vibration.Clear();

        // Host: the level a motor was last set to (0 when stopped, ended or never set).
        public float HostVibration(int motorIndex) =>
            vibration.TryGetValue(motorIndex, out var v) && Time.realtimeSinceStartup < v.until ? v.level : 0f;
    }
}
