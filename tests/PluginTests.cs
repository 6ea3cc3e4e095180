/*
 * Checks the plugin on the stub host. Each test gets a fresh config folder and cleared static
 * state, then loads the plugins as the example does. It places Command essences along x from the
 * player at the origin, then runs frames or types settings and checks what was given, opened,
 * queued and saved.
 */
using AutoItemPickup;
using AutoItemPickup.Configuration;
using BepInEx;
using BepInEx.Bootstrap;
using CommandQueue;
using RiskOfOptions;
using RoR2;
using RoR2.Artifacts;
using UnityEngine;
using Xunit;

// One class, so that the tests run one at a time; each clears what others leave.
public class PluginTests : IDisposable
{
	readonly PickupIndex hoof = new((ItemIndex)1), crowbar = new((ItemIndex)2), glasses = new((ItemIndex)3);
	readonly AutoItemPickupPlugin plugin;

	public PluginTests() {
		Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
		// Drops the onLoad handlers of earlier tests' configs, so invoking it binds only this
		// plugin's filters.
		RoR2Application.onLoad = null;
		InstanceTracker.GetInstancesList<PickupPickerController>().Clear();
		ModSettingsManager.options.Clear();
		QueueManager.queue.Clear();
		ItemCatalog.SetItemDefs("Syringe", "Hoof", "Crowbar", "Glasses");
		Chainloader.Load<RiskOfOptionsPlugin>();
		Chainloader.Load<CommandQueuePlugin>();
		plugin = Chainloader.Load<AutoItemPickupPlugin>();
		new GameObject().AddComponent<Run>();
		LocalUserManager.AddLocalPlayer();
	}

	/// <summary>
	/// Destroying the plugin runs OnDestroy, which unregisters its handlers before the next test
	/// loads another.
	/// </summary>
	public void Dispose() => UnityEngine.Object.Destroy(plugin);

	/// <summary>
	/// The player's body stays at the origin, so the distance given is the essence's range from the
	/// player along x.
	/// </summary>
	static PickupPickerController Essence(float distance, PickupIndex pickup, bool isTempItem = false, bool isRental = false, bool available = true) =>
		CommandArtifactManager.CreateEssence(new(distance, 0, 0), [new(new(pickup, isTempItem, isRental), available)]);

	[Fact]
	public void QueuedEssencesAreChosenNearestFirstWithoutTheirMenus() {
		PickupPickerController far = Essence(4, crowbar), near = Essence(2, hoof), other = Essence(1, glasses);
		QueueManager.queue.AddRange([(ItemTier.Tier1, crowbar), (ItemTier.Tier2, hoof)]);
		// After one update only the nearer queued essence, hoof at 2, has been given; crowbar at 4
		// waits.
		RoR2Application.onUpdate();
		Assert.Equal((hoof, PickupIndex.none), (near.given, far.given));
		RoR2Application.RunFrames(10);
		Assert.Equal((crowbar, PickupIndex.none, 0, false), (far.given, other.given, QueueManager.queue.Count, near.menuOpened || far.menuOpened));
	}

	[Fact]
	public void AMenuOpenedWhileNothingQueuedMatchesOpensAsUsual() {
		var essence = Essence(1, glasses);
		QueueManager.queue.Add((ItemTier.Tier2, hoof));
		LocalUserManager.GetFirstLocalUser().cachedBody.GetComponent<Interactor>().AttemptInteraction(essence.gameObject);
		Assert.True(essence.menuOpened);
	}

	[Fact]
	public void EssencesOutOfReachOrWithoutARealQueuedOptionAreLeftAlone() {
		var inReach = Essence(4, hoof);
		Essence(5.6f, hoof);
		Essence(1, hoof, isTempItem: true);
		Essence(1, hoof, isRental: true);
		Essence(1, hoof, available: false);
		// Two hoofs are queued so that, if any excluded essence took one as well, the queue would
		// end empty.
		QueueManager.queue.AddRange([(ItemTier.Tier2, hoof), (ItemTier.Tier2, hoof)]);
		plugin.modConfig.autoOpenQueuedCommand.Value = false;
		RoR2Application.RunFrames(10);
		plugin.modConfig.autoOpenQueuedCommand.Value = true;
		plugin.modConfig.queuedCommandRadius.Value = 3;
		RoR2Application.RunFrames(10);
		Assert.Equal(PickupIndex.none, inReach.given);
		// Past the cutoff of 6, the reach stops at 5.5.
		plugin.modConfig.queuedCommandRadius.Value = 10;
		RoR2Application.RunFrames(10);
		Assert.Equal(hoof, inReach.given);
		// One hoof left means only the essence at 4 took one; the one at 5.6 lies past 5.5.
		Assert.Single(QueueManager.queue);
	}

	[Fact]
	public void FilterTextTypedOnceTheCatalogLoadsReachesTheEntryAndTheFileUnlessUnknown() {
		// Eleven options come from the constructor's entries; the filters are not bound until
		// onLoad.
		Assert.Equal(11, ModSettingsManager.options.Count);
		RoR2Application.onLoad();
		var text = ModSettingsManager.options.First(option => option.entry.Definition.Key == "ItemWhitelist").entry;
		var real = plugin.modConfig.OnDrop.ItemWhitelistEntry;
		text.BoxedValue = "Crowbar ,Hoof";
		// Reads the file back through a new ConfigFile: 'Crowbar ,Hoof' is saved as 'Hoof,
		// Crowbar', since Hoof has index 1 and Crowbar 2.
		Assert.Equal("Hoof, Crowbar", new BepInEx.Configuration.ConfigFile(Path.Combine(Paths.ConfigPath, "AutoItemPickup.cfg"), false).Bind("OnDrop", "ItemWhitelist", ItemSet.Deserialize(""), "").Value.ToString());
		var log = new StringWriter();
		Console.SetOut(log);
		// Shovel is not in the catalog, so the typed text is logged as invalid and the real entry
		// keeps its value.
		text.BoxedValue = "Hoof, Shovel";
		Assert.Contains("Invalid value for OnDrop/ItemWhitelist", log.ToString());
		Assert.Equal("Hoof, Crowbar", real.Value.ToString());
		real.Value = ItemSet.Deserialize("Syringe");
		Assert.Equal("Syringe", text.BoxedValue);
	}

	[Fact]
	public void SetsReadAnySpellingAsOneTextAndRefuseUnknownNames() {
		// The empty piece is dropped, case is ignored and the duplicate Tier1 collapses, leaving
		// enum order.
		Assert.Equal("Tier1, Boss", ItemTierSet.Deserialize(" boss,TIER1,, Tier1").ToString());
		Assert.Equal("Syringe, Crowbar", ItemSet.Deserialize("Crowbar,Syringe , Crowbar").ToString());
		Assert.Throws<FormatException>(() => ItemTierSet.Deserialize("Tier1, 1"));
		Assert.Contains("'crowbar'", Assert.Throws<FormatException>(() => ItemSet.Deserialize("Hoof, crowbar")).Message);
	}
}
