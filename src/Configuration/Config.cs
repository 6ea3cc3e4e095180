/*
 * Declares the mod's settings and binds them to the BepInEx config file. Eleven plain entries bind
 * at once in the constructor, while the two item filters wait for the game's onLoad because they
 * hold item names. Until then OnDrop and OnTeleport are null and Ready is false; afterwards
 * OnConfigReady fires, so readers must check Ready or subscribe to that event.
 */
using System;

using BepInEx.Configuration;

using RoR2;


namespace AutoItemPickup.Configuration;

/// <summary>
/// Which player receives each shared item; Sequential is the default.
/// </summary>
public enum DistributionMode { Sequential, Random, Closest }

public class Config
{
	public readonly ConfigEntry<DistributionMode> distributionMode;
	public readonly ConfigEntry<bool> distributeToDeadPlayers, printerOverrideTarget, scrapperOverrideTarget, distributeOnDrop, distributeOnTeleport;
	public readonly ConfigEntry<bool> teleportCommandOnDrop, teleportCommandOnTeleport, teleportCommandObeyTier, autoOpenQueuedCommand;
	public readonly ConfigEntry<float> queuedCommandRadius;
	
	public ItemFilter OnDrop { get; private set; } = null!;
	public ItemFilter OnTeleport { get; private set; } = null!;
	public bool Ready { get; private set; }
	public event Action? OnConfigReady;
	
	/// <summary>
	/// Must be constructed before onLoad fires, or the handler below never runs and the filters
	/// stay unbound.
	/// </summary>
	public Config(ConfigFile file) {
		distributionMode = file.Bind("General", "DistributionMode", DistributionMode.Sequential, "Who gets each item.");
		distributeToDeadPlayers = file.Bind("General", "DistributeToDeadPlayers", true, "Give items to dead players.");
		printerOverrideTarget = file.Bind("General", "PrinterOverrideTarget", true, "Printed items go to the user.");
		scrapperOverrideTarget = file.Bind("General", "ScrapperOverrideTarget", true, "Scrap goes to the user.");
		distributeOnDrop = file.Bind("Items", "DistributeOnDrop", false, "Share items as they drop.");
		distributeOnTeleport = file.Bind("Items", "DistributeOnTeleport", true, "Share items left at teleporting.");
		teleportCommandOnDrop = file.Bind("Items", "TeleportCommandOnDrop", false, "Send Command essences as they drop.");
		teleportCommandOnTeleport = file.Bind("Items", "TeleportCommandOnTeleport", true, "Send essences left at teleporting.");
		teleportCommandObeyTier = file.Bind("Items", "TeleportCommandObeyTier", true, "Send essences by the tier filter.");
		autoOpenQueuedCommand = file.Bind("CommandQueue", "AutoOpenQueuedCommand", true, "Take queued items from near Command essences.");
		queuedCommandRadius = file.Bind("CommandQueue", "QueuedCommandRadius", 5f, "Reach for those essences, in metres.");
		
		// Filters hold item names, so they bind once the item catalog loads.
		RoR2Application.onLoad += () => {
			OnDrop = new ItemFilter(file, "OnDrop");
			OnTeleport = new ItemFilter(file, "OnTeleport");
			// Ready is set before the event fires, so a subscriber that checks it sees true.
			Ready = true;
			OnConfigReady?.Invoke();
		};
	}
}
