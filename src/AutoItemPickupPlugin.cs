/*
 * Starts the mod inside BepInEx. Awake wires logging, builds the settings, registers each hook
 * handler and, when Risk Of Options is loaded, adds the settings to its menu; OnDestroy
 * unregisters the same handlers.
 */
using BepInEx;
using BepInEx.Bootstrap;

using AutoItemPickup.Configuration;
using AutoItemPickup.Hooks;


namespace AutoItemPickup;

[BepInPlugin("AutoItemPickup", "AutoItemPickup", "1.0.0")]
[BepInDependency("com.kuberoot.commandqueue", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency(RiskOfOptionsCompat.Guid, BepInDependency.DependencyFlags.SoftDependency)]
public class AutoItemPickupPlugin : BaseUnityPlugin
{
	public Config modConfig = null!;
	AbstractHookHandler[] handlers = [];
	
	void Awake() {
		// Set first so anything logged during the rest of set-up reaches the log.
		Log.logSource = Logger;
		modConfig = new Config(Config);
		handlers = [new CommandQueueHandler { Plugin = this }];
		foreach (var handler in handlers) handler.RegisterHooks();
		if (Chainloader.PluginInfos.ContainsKey(RiskOfOptionsCompat.Guid)) RiskOfOptionsCompat.Register(modConfig);
	}
	
	void OnDestroy() {
		foreach (var handler in handlers) handler.UnregisterHooks();
	}
}
