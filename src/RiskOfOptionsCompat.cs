/*
 * Adds the mod's settings to the Risk Of Options menu: a description, an icon decoded from an
 * embedded resource, and options bound directly to the existing config entries. The item filter
 * text fields are added only once the config is ready, and through the OnConfigReady event if it
 * is not yet ready. Text fields need string entries, so each filter entry gets a string proxy in a
 * separate file that does not save on set. Two SettingChanged handlers, guarded by one shared
 * flag, keep the proxy and the real entry in step.
 */
using System;
using System.IO;
using System.Reflection;

using BepInEx;
using BepInEx.Configuration;

using RiskOfOptions;
using RiskOfOptions.Options;

using UnityEngine;

using AutoItemPickup.Configuration;


namespace AutoItemPickup;

internal static class RiskOfOptionsCompat
{
	public const string Guid = "com.rune580.riskofoptions";
	
	/// <summary>
	/// Created in RegisterFilters and required by AddTextOption, which dereferences it.
	/// </summary>
	static ConfigFile? proxyFile;
	/// <summary>
	/// Cached sprite, so a repeated registration reuses it instead of decoding again.
	/// </summary>
	static Sprite? modIcon;
	
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] // Prevent assembly verification from loading optional ROO at hook setup.
	public static void Register(Config config) {
		RegisterIcon();
		ModSettingsManager.SetModDescription("Automatically distributes items among players using the host's settings. Optional CommandQueue auto-interaction uses each player's local queue and settings.");
		
		ModSettingsManager.AddOption(new ChoiceOption(config.distributionMode));
		ModSettingsManager.AddOption(new CheckBoxOption(config.distributeToDeadPlayers));
		ModSettingsManager.AddOption(new CheckBoxOption(config.printerOverrideTarget));
		ModSettingsManager.AddOption(new CheckBoxOption(config.scrapperOverrideTarget));
		
		ModSettingsManager.AddOption(new CheckBoxOption(config.distributeOnDrop));
		ModSettingsManager.AddOption(new CheckBoxOption(config.distributeOnTeleport));
		ModSettingsManager.AddOption(new CheckBoxOption(config.teleportCommandOnDrop));
		ModSettingsManager.AddOption(new CheckBoxOption(config.teleportCommandOnTeleport));
		ModSettingsManager.AddOption(new CheckBoxOption(config.teleportCommandObeyTier));
		
		ModSettingsManager.AddOption(new CheckBoxOption(config.autoOpenQueuedCommand));
		ModSettingsManager.AddOption(new FloatFieldOption(config.queuedCommandRadius));
		
		// Deferring keeps filter fields from being built before the filter entries exist.
		if (config.Ready) RegisterFilters (config);
		else config.OnConfigReady += () => RegisterFilters(config);
	}
	
	static void RegisterIcon() {
		Texture2D? iconTexture = null;
		try {
			if (!modIcon) {
				using var iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("AutoItemPickup.icon.png");
				if (iconStream == null) throw new FileNotFoundException("Embedded mod icon was not found.");
				
				using var iconBytes = new MemoryStream();
				iconStream.CopyTo(iconBytes);
				
				// The 2x2 size is only a starting size; LoadImage replaces it with the decoded
				// image's dimensions.
				iconTexture = new Texture2D(2, 2);
				if (!iconTexture.LoadImage(iconBytes.ToArray())) throw new InvalidDataException("Could not decode the mod icon.");
				modIcon = Sprite.Create(iconTexture, new Rect(0f, 0f, iconTexture.width, iconTexture.height), new Vector2(.5f, .5f));
			}
			ModSettingsManager.SetModIcon(modIcon);
		} catch (Exception e) {
			// The texture is destroyed only if no sprite was made from it, since a created sprite
			// still uses it.
			if (iconTexture && !modIcon) UnityEngine.Object.Destroy(iconTexture);
			Log.LogWarning($"Could not load the Risk Of Options icon; settings remain available.\n{e}");
		}
	}
	
	static void RegisterFilters(Config config) {
		try {
			// ROO text options require string entries. Bind text mirrors in a separate,
			// unused file so the real entries keep their own types.
			proxyFile = new ConfigFile(Path.Combine(Paths.ConfigPath, "AutoItemPickup.riskofoptions.unused"), false) { SaveOnConfigSet = false };
			AddFilter(config.OnDrop);
			AddFilter(config.OnTeleport);
		} catch (Exception e) {
			Log.LogWarning($"Could not add the item filters to the Risk Of Options menu; they still work in the .cfg file.\n{e}");
		}
	}
	
	static void AddFilter(ItemFilter filter) {
		AddTextOption(filter.TierWhitelistEntry, ItemTierSet.Deserialize);
		AddTextOption(filter.ItemWhitelistEntry, ItemSet.Deserialize);
		AddTextOption(filter.ItemBlacklistEntry, ItemSet.Deserialize);
	}
	
	static void AddTextOption<T>(ConfigEntry<T> real, Func<string, T> parse) where T : class {
		// The hidden unused file uses the same keys as the real entry; the real file
		// still holds the only saved value.
		var definition = real.Definition;
		// The proxy starts from the real value's string form, or empty for null.
		var proxy = proxyFile!.Bind(definition, real.Value?.ToString() ?? "", real.Description);
		
		// Shared by both handlers: changing one side raises the other side's SettingChanged, and
		// the flag stops that echo from writing back.
		bool syncing = false;
		proxy.SettingChanged += (_, _) => {
			if (syncing) return;
			syncing = true;
			try {
				// A parse exception is logged and leaves the real entry unchanged. The string-form
				// comparison skips rewriting a value that serializes the same.
				T parsed = parse(proxy.Value ?? "");
				if (parsed.ToString() != (real.Value?.ToString() ?? "")) real.Value = parsed;
			} catch (Exception e) {
				Log.LogWarning($"Invalid value for {definition.Section}/{definition.Key}: {e.Message}");
			} finally {
				syncing = false;
			}
		};
		
		real.SettingChanged += (_, _) => {
			if (syncing) return;
			syncing = true;
			try {
				string? gui = real.Value?.ToString() ?? "";
				// Assigned only on a real difference, so an unchanged text field is not re-raised.
				if (proxy.Value != gui) proxy.Value = gui;
			} finally {
				syncing = false;
			}
		};
		
		ModSettingsManager.AddOption(new StringInputFieldOption(proxy));
	}
}
