// Stand-in for UniverseLib's UI base: only the root object of a mod's menu.
using UnityEngine;

namespace UniverseLib.UI
{
    public class UIBase
    {
        public GameObject RootObject { get; set; }
    }
}
