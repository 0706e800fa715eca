/*
 * Event data pairing an integer key, read by GetIRKey, with a command string; both are set once in
 * the constructor.
 */
using System;

namespace ObreVel.Controls
{

    public class RemoteEventArgs : EventArgs
    {
        public RemoteEventArgs(int key, string cmd)
        {
            _irKey = key;
            _command = cmd;
        }
        public int GetIRKey()
        {
            return _irKey;
        }
        public string GetCommand()
        {
            return _command;
        }

        private int _irKey;
        private string _command;
    }
}
