/*
 * Checks how Config turns the program's config file sections into its static settings. Most cases
 * run through Hmi.WithSection, which runs a delegate in a new application domain whose config file
 * has one section replaced and returns what the delegate stored under "result". Each case
 * therefore sees only its own edited section, and this domain keeps the values of the unedited
 * file. Where full ini paths are checked, Hmi(false) is constructed first, which builds the form
 * without showing it.
 */
using System;
using System.IO;
using Xunit;

namespace BelneVel.HMI.Tests
{
	public class ConfigTests
	{
		// The settings are read from the config file; the command ini paths are made full.
		[Fact]
		public void SettingsAreReadAndCommandIniPathsMadeFull()
		{
			// The full ini paths are read only after this construction, so it must come before the
			// asserts.
			new Hmi(false);

			Assert.Equal("Config", Config.ConfigPath);
			Assert.True(Config.AutoActivate);
			Assert.True(Config.MouseFeature.ExitWithDoubleClick);
			Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "SoftKeyUser.ini"), Config.CommandKeyIni.SoftKeyUserIniFullPath);
		}

		[Fact]
		public void MissingSectionsGiveTheDefaults()
		{
			// With an empty belnevel.hmi section the expected fallbacks are ConfigPath "Config",
			// OfficeEnabled False, AutoActivate True, MenuKeyIni "MenuKey.ini", EnableExitDialog
			// False and ShowDialogWithClick True. They are joined into one string because SetData
			// carries a single value back across the domain.
			Assert.Equal("Config False True MenuKey.ini False True", Hmi.WithSection("belnevel.hmi", "<belnevel.hmi />", () =>
				AppDomain.CurrentDomain.SetData("result", string.Join(" ", Config.ConfigPath, Config.OfficeEnabled, Config.AutoActivate,
					Config.CommandKeyIni.MenuKeyIni, Config.MouseFeature.EnableExitDialog, Config.MouseFeature.ShowDialogWithClick))));
		}

		[Fact]
		public void OnlyTrueInAnyCaseEnablesAndAPresentOtherValueDisablesAutoActivate()
		{
			// Upper-case TRUE still enables OfficeEnabled, while a present "1" turns AutoActivate
			// off even though its default is True.
			Assert.Equal("True False", Hmi.WithSection("default", "<default><add key=\"OfficeEnabled\" value=\"TRUE\" /><add key=\"AutoActivate\" value=\"1\" /></default>", () =>
				AppDomain.CurrentDomain.SetData("result", Config.OfficeEnabled + " " + Config.AutoActivate)));
			// "yes" is not taken as true.
			Assert.Equal("False", Hmi.WithSection("default", "<default><add key=\"OfficeEnabled\" value=\"yes\" /></default>", () =>
				AppDomain.CurrentDomain.SetData("result", Config.OfficeEnabled.ToString())));
		}

		[Fact]
		public void MouseFeaturesParseTrueAndFalseOnlyAndThrowOtherwise()
		{
			// " True " with surrounding spaces reads as True, but "1" makes reading
			// EnableExitDialog throw FormatException. The exception is caught inside the domain so
			// that only its type name comes back.
			Assert.Equal("True FormatException", Hmi.WithSection("mousefeature", "<mousefeature><add key=\"ShowDialogWithClick\" value=\" True \" /><add key=\"EnableExitDialog\" value=\"1\" /></mousefeature>", () =>
			{
				string result = Config.MouseFeature.ShowDialogWithClick.ToString();
				try
				{
					result += Config.MouseFeature.EnableExitDialog;
				}
				catch (FormatException e)
				{
					result += " " + e.GetType().Name;
				}
				AppDomain.CurrentDomain.SetData("result", result);
			}));
		}

		[Fact]
		public void ConfiguredIniNamesAreExpandedAndResolvedAgainstTheConfigPath()
		{
			// A rooted ConfigPath is combined with the default MenuKey.ini name, giving
			// /etc/hmi/MenuKey.ini.
			Assert.Equal("/etc/hmi/MenuKey.ini", Hmi.WithSection("default", "<default><add key=\"ConfigPath\" value=\"/etc/hmi\" /></default>", () =>
			{
				new Hmi(false);
				AppDomain.CurrentDomain.SetData("result", Config.CommandKeyIni.MenuKeyIniFullPath);
			}));
			// The %InstallationDir% name ends up as base directory, Config, sub, soft.ini, with
			// its backslashes becoming separators, while the rooted /ini/user.ini is kept as it
			// stands.
			Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "sub", "soft.ini") + "|/ini/user.ini", Hmi.WithSection("commandini",
				"<commandini><add key=\"SoftKeyIni\" value=\"%InstallationDir%\\sub\\soft.ini\" /><add key=\"SoftKeyUserIni\" value=\"/ini/user.ini\" /></commandini>", () =>
			{
				new Hmi(false);
				AppDomain.CurrentDomain.SetData("result", Config.CommandKeyIni.SoftKeyIniFullPath + "|" + Config.CommandKeyIni.SoftKeyUserIniFullPath);
			}));
		}

		[Fact]
		public void MakeFullPathDropsTheFileProtocolAndKeepsTheCurrentDirectory()
		{
			string current = Directory.GetCurrentDirectory();
			// Moving the current directory to the temp folder shows that the result depends on the
			// base directory, not the current one, and that the call leaves the current directory
			// where it was.
			Directory.SetCurrentDirectory(Path.GetTempPath());
			string temp = Directory.GetCurrentDirectory();
			try
			{
				Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "a.ini"), Config.CommandKeyIni.MakeFullPath("file:///Config/a.ini"));
				Assert.Equal(temp, Directory.GetCurrentDirectory());
			}
			finally
			{
				// Restored in finally so that later tests run in the original directory even when
				// an assert fails.
				Directory.SetCurrentDirectory(current);
			}
		}
	}
}
