// Stand-in for the BepInEx mod loader: the plug-in's base class and attribute.
using System;
using UnityEngine;

namespace BepInEx {
    public class BaseUnityPlugin : MonoBehaviour {
    }

    public class BepInPlugin : Attribute {
        public BepInPlugin(string GUID, string Name, string Version) {
        }
    }
}
