/*
 * Runs the plugin end to end on the stub host. It loads the three plugins and fires the catalog
 * load that binds the item filters. It then sets out two Command essences with crowbar and hoof
 * queued and runs 20 frames. Last, it prints what each essence gave, the settings menu, the result
 * of typing two whitelist texts, and the saved config file.
 */
using AutoItemPickup;
using BepInEx;
using BepInEx.Bootstrap;
using CommandQueue;
using RiskOfOptions;
using RoR2;
using RoR2.Artifacts;
using UnityEngine;

// Plays the host: BepInEx, then the game.
Paths.ConfigPath = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "AutoItemPickup-example");
// RiskOfOptions loads first because Chainloader.Load records each plugin before its Awake runs,
// and AutoItemPickup's Awake adds its menu only if RiskOfOptionsCompat.Guid is already recorded.
Chainloader.Load<RiskOfOptionsPlugin>();
Chainloader.Load<CommandQueuePlugin>();
var config = Chainloader.Load<AutoItemPickupPlugin>().modConfig;
// Names get indices by position, Syringe 0 to Glasses 3, matching the pickups below; the filters
// bound at onLoad parse any saved item names through this catalog.
ItemCatalog.SetItemDefs("Syringe", "Hoof", "Crowbar", "Glasses");
RoR2Application.onLoad();
new GameObject().AddComponent<Run>();
LocalUserManager.AddLocalPlayer();
PickupIndex syringe = new((ItemIndex)0), hoof = new((ItemIndex)1), crowbar = new((ItemIndex)2), glasses = new((ItemIndex)3);
PickupPickerController[] essences = [
	CommandArtifactManager.CreateEssence(new(3, 0, 0), new(new(syringe)), new(new(crowbar))),
	CommandArtifactManager.CreateEssence(new(0, 2, 0), new(new(hoof)), new(new(glasses)))];
QueueManager.queue.AddRange([(ItemTier.Tier1, crowbar), (ItemTier.Tier2, hoof)]);
// Each frame calls onUpdate and moves Time.time on by 0.05, so 20 frames span one second.
RoR2Application.RunFrames(20);
foreach (var essence in essences)
	Console.WriteLine($"Essence of {essence.options[0].pickup.pickupIndex}, {essence.options[1].pickup.pickupIndex}: gave {essence.given}, menu opened: {essence.menuOpened}");

Console.WriteLine($"\nMenu: {ModSettingsManager.description} Icon: {(bool)ModSettingsManager.icon}");
foreach (var option in ModSettingsManager.options)
	Console.WriteLine($"{option.entry.Definition.Section}/{option.entry.Definition.Key} = {option.entry.BoxedValue}");
var whitelist = ModSettingsManager.options.First(option => option.entry.Definition.Key == "ItemWhitelist").entry;
foreach (var typed in new[] { "Hoof ,Syringe", "Hoof, Shovel" }) {
	// As an ItemSet, 'Hoof ,Syringe' reads as 'Syringe, Hoof', ordered by catalog index, while
	// 'Shovel' names no catalog item and fails to parse.
	whitelist.BoxedValue = typed;
	Console.WriteLine($"Typed '{typed}': OnDrop/ItemWhitelist = {config.OnDrop.ItemWhitelistEntry.Value}");
}
Console.WriteLine($"\n{File.ReadAllText(Path.Combine(Paths.ConfigPath, "AutoItemPickup.cfg"))}");
