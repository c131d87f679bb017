/*
 * Fixed identity strings for the mod, plus the default external and embedded UI bundle names.
 */
using BepInEx;

namespace ZalraRo;

internal static class Constants
{
    public const string ModGuid = "Brivovel.ZalraRo";
    public const string ModName = "ZalraRo";
    public const string ModVersion = "0.2.3";
    public const string DefaultBundleName = "zalraro";
    public const string EmbeddedBundleResourceName = "ZalraRo.zalraro";
}
