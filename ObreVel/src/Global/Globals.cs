using System;

namespace ObreVel.Global
{
    public static class Globals
    {
        /// <summary>
        /// The remote-control skin package in use, relative to the Remotes folder.
        /// </summary>
        public static String CurrentRemoteSprPath;
    }
}
