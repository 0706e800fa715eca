/*
 * Holds one public untyped Hashtable, Map, with no logic.
 */
using System.Collections;

namespace RCXamlSkinGen.RemoteDB
{
	public class KeyMap
	{
        public Hashtable Map;

    }
}
