using System;

namespace MCommon
{
    /// <summary>
    /// The command interface a host drives an engine through: text commands, the position as a
    /// string, and the callbacks it reports through.
    /// </summary>
    public interface IEngine
    {
        string DoCommand(string cmd);
        string GetState();
        void LoadState(string state);
        void SetCallback(Action<string> cb);
        void SetCallbackGameOver(Action<int, int> cb);
        void SetCallbackMove(Action<int, int, int, int> cb);
    }
}
