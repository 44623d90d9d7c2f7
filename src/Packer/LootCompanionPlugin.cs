/*
 * BepInEx plugin entry for the h3vr.exe process, with a soft dependency on H3MP. On Awake it
 * records whether H3MP is loaded, which LootCompanion checks before making network player lookups,
 * and it exposes a static logger.
 */
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;

namespace Packer;

[BepInProcess("h3vr.exe")]
[BepInDependency("VIP.TommySoucy.H3MP", BepInDependency.DependencyFlags.SoftDependency)]
[BepInPlugin(Id, Id, "1.1.0+fa23c3c27f6b5d967147722319997801bb9ffa9c")]

public class LootCompanionPlugin : BaseUnityPlugin
{
    public static bool h3mpEnabled;
    

    private void Awake()
    {
        Logger = base.Logger;
        h3mpEnabled = Chainloader.PluginInfos.ContainsKey("VIP.TommySoucy.H3MP");
    }


    /// <summary>
    /// Hides the base logger so other classes can reach it statically. It is set in Awake.
    /// </summary>
    internal new static ManualLogSource Logger { get; private set; }
    public const string Id = "LootCompanion";
    public static string Name => Id;
    public static string Version => "1.1.0+fa23c3c27f6b5d967147722319997801bb9ffa9c";
}
