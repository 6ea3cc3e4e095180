// Plain stand-in for the Risk Of Options menu: it keeps what it is given.
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using RiskOfOptions.Options;
using UnityEngine;

namespace RiskOfOptions
{
	[BepInPlugin("com.rune580.riskofoptions", "RiskOfOptions", "1.0.0")]
	public class RiskOfOptionsPlugin : BaseUnityPlugin { }

	public static class ModSettingsManager
	{
		public static string description;
		public static Sprite icon;
		public static readonly List<BaseOption> options = new();

		public static void SetModDescription(string modDescription) => description = modDescription;
		public static void SetModIcon(Sprite modIcon) => icon = modIcon;
		public static void AddOption(BaseOption option) => options.Add(option);
	}
}

namespace RiskOfOptions.Options
{
	public abstract class BaseOption(ConfigEntryBase entry) { public readonly ConfigEntryBase entry = entry; }
	public class ChoiceOption(ConfigEntryBase entry) : BaseOption(entry);
	public class CheckBoxOption(ConfigEntry<bool> entry) : BaseOption(entry);
	public class FloatFieldOption(ConfigEntry<float> entry) : BaseOption(entry);
	public class StringInputFieldOption(ConfigEntry<string> entry) : BaseOption(entry);
}
