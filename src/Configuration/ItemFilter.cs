/*
 * Holds one section's three sharing filters, a tier whitelist plus an item whitelist and
 * blacklist, as config entries kept in the file as comma-separated text.
 */
using System;

using BepInEx.Configuration;


namespace AutoItemPickup.Configuration;

public class ItemFilter
{
	public ConfigEntry<ItemTierSet> TierWhitelistEntry { get; }
	public ConfigEntry<ItemSet> ItemWhitelistEntry { get; }
	public ConfigEntry<ItemSet> ItemBlacklistEntry { get; }
	
	/// <summary>
	/// Writes a value with its ToString and reads text back through the given parser, whose
	/// FormatException on unknown names passes out of the converter.
	/// </summary>
	static void AddConverter<T>(Func<string, T> deserialize) =>
		TomlTypeConverter.AddConverter(typeof(T), new TypeConverter { ConvertToString = (value, _) => value.ToString(), ConvertToObject = (text, _) => deserialize(text)! });
	
	public ItemFilter(ConfigFile file, string section) {
		// BepInEx stores only the types that TomlTypeConverter knows.
		AddConverter(ItemTierSet.Deserialize);
		// Both converters must exist before the Binds below, which turn saved text into sets and
		// defaults into text through them.
		AddConverter(ItemSet.Deserialize);
		TierWhitelistEntry = file.Bind(section, "TierWhitelist", ItemTierSet.Deserialize("Tier1, Tier2, Tier3, Boss"), "Item tiers to share.");
		ItemWhitelistEntry = file.Bind(section, "ItemWhitelist", ItemSet.Deserialize(""), "Items to share whatever their tier.");
		ItemBlacklistEntry = file.Bind(section, "ItemBlacklist", ItemSet.Deserialize(""), "Items never to share.");
	}
}
