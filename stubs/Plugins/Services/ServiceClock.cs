// Helper for the service stand-ins (not a plug-in itself): runs an answer a moment later in game time, from EngineHost.FrameCallbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

internal static class ServiceClock
{
    private static readonly List<KeyValuePair<float, Action>> pending = new List<KeyValuePair<float, Action>>();
    private static readonly Action frameCallback = update;
    private static readonly List<Action> resetActions = new List<Action>();
    private static readonly Action resetCallback = reset;

    public static void After(float seconds, Action action)
    {
        Register();
        pending.Add(new KeyValuePair<float, Action>(Time.time + seconds, action));
    }

    // Makes sure the clock runs and that the action runs when the engine is reset.
    public static void Register(Action onReset = null)
    {
        if (!EngineHost.FrameCallbacks.Contains(frameCallback))
        {
            EngineHost.FrameCallbacks.Add(frameCallback);
        }
        if (!EngineHost.ResetCallbacks.Contains(resetCallback))
        {
            EngineHost.ResetCallbacks.Add(resetCallback);
        }
        if (onReset != null && !resetActions.Contains(onReset))
        {
            resetActions.Add(onReset);
        }
    }

    private static void update()
    {
        foreach (KeyValuePair<float, Action> entry in pending.ToArray())
        {
            if (entry.Key <= Time.time)
            {
                pending.Remove(entry);
                entry.Value();
            }
        }
    }

    private static void reset()
    {
        pending.Clear();
        foreach (Action action in resetActions)
        {
            action();
        }
    }
}
