/*
 * Loads the embedded asset bundle from the assembly's manifest resources and keeps it in a static
 * field for the rest of the mod to read.
 */
using System.IO;
using System.Reflection;
using UnityEngine;

namespace PlayableDevastator
{
    internal class Assets
    {
        public static AssetBundle MainAssetBundle;

        public static void PopulateAssets()
        {
            // The null check makes repeat calls reuse the first bundle rather than load it again.
            if (MainAssetBundle == null)
            {
                using (Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("PlayableDevastator.devastatorassets"))
                    MainAssetBundle = AssetBundle.LoadFromStream(manifestResourceStream);
            }
        }
    }
}
