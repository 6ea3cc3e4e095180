/*
 * Turns comma-separated names into sorted, duplicate-free sets of items or tiers and back into
 * canonical text, for use as config values; empty pieces are dropped, so blank text gives an empty
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RoR2;


namespace AutoItemPickup.Configuration;

// Names separated by commas, in any order; the text is canonical.
public class ItemSet(SortedSet<ItemIndex> items)
{
	/// <summary>
	/// Each name must match a catalog item exactly, or a FormatException names it; with Syringe at
	/// 0 and Crowbar at 2, 'Crowbar,Syringe , Crowbar' prints back as 'Syringe, Crowbar'.
	/// </summary>
	public static ItemSet Deserialize(string text) => new(ParseNames(text, name =>
		ItemCatalog.FindItemIndex(name) is var index and not ItemIndex.None ? index : throw new FormatException($"Unknown item '{name}'.")));
	
	internal static SortedSet<T> ParseNames<T>(string text, Func<string, T> find) => new(text.Split(',').Select(name => name.Trim()).Where(name => name != "").Select(find));
	
	public override string ToString() => string.Join(", ", items.Select(item => ItemCatalog.GetItemDef(item).name));
}

public class ItemTierSet(SortedSet<ItemTier> tiers)
{
	// Names in any case; a number is no tier.
	public static ItemTierSet Deserialize(string text) => new(ItemSet.ParseNames(text, name =>
		Enum.GetNames(typeof(ItemTier)).Contains(name, StringComparer.OrdinalIgnoreCase) ? Enum.Parse<ItemTier>(name, true) : throw new FormatException($"Unknown item tier '{name}'.")));
	
	public override string ToString() => string.Join(", ", tiers);
}
