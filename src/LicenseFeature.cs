/*
 * Reads a version string from the local machine registry and turns it into a license feature name
 * and version. Init reads the string, rejects it unless it contains a "V" followed by two
 * dot-separated numbers, then takes the first two digit runs: the first is appended to a fixed
 * prefix to form FeatureName, and the second plus ".0" becomes FeatureVersion. Init returns false
 * as soon as a step fails.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace BelneVel.HMI
{
	/// <summary>
	/// Summary description for LicenseFeature.
	/// </summary>
	internal class LicenseFeature
	{
		#region Properties
		private string _featureName;
		public string FeatureName { get { return _featureName; }}

		private string _featureVersion;
		public string FeatureVersion { get { return _featureVersion; }}
		#endregion

		#region VersionParsing
		/// <summary>
		/// IsMatch is not anchored, so the pattern may match anywhere in the string; "V5.4" and
		/// "V5.4 SP1" both pass.
		/// </summary>
		private readonly string _versionStringPattern = @"V\d+\.\d+.*";
		private readonly string _versionSubPattern = @"\d+";
		private readonly short _majorVersionIndexInColl = 0;
		private readonly short _minorVersionIndexInColl = 1;
		#endregion VersionParsing

		public LicenseFeature()
		{}

		public bool Init()
		{	
			string curVerStr = ReadRegVersionStr();			
			if (!IsValidVersionStr(curVerStr))
				return false;

			if (!ParseVersionStrAndSetLicenseFeature(curVerStr))
				return false;

			return true;
		}

		private bool IsValidVersionStr(string verStr)
		{
			Regex re = new Regex(this._versionStringPattern, RegexOptions.CultureInvariant);
			if (!re.IsMatch(verStr))
				return false;
			return true;
		}

		private bool ParseVersionStrAndSetLicenseFeature(string verString)
		{	
			Regex re = new Regex(this._versionSubPattern, RegexOptions.CultureInvariant);
			MatchCollection matchCol1 = re.Matches(verString);
			if (matchCol1.Count < 2)
				return false;

			// For "V5.4.10" the digit runs are "5", "4" and "10", giving the prefix plus "5" as
			// the name and "4.0" as the version; later runs are ignored.
			this._featureName = @"KUKAROB_HMI_" + matchCol1[this._majorVersionIndexInColl].ToString();
			this._featureVersion = matchCol1[this._minorVersionIndexInColl].ToString() + ".0";
			return true;						
		}

		private string ReadRegVersionStr()
		{
			string verString = string.Empty;
			RegistryKey kpsKey = null;
			try
			{
				kpsKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LANDALIA Roboter GmbH\Version", false);
				// A missing key makes OpenSubKey return null and a missing value makes GetValue
				// return null, so either case throws here; the exception is traced and the empty
				// string is returned, which then fails the pattern check.
				verString = kpsKey.GetValue("Version").ToString();
			}
			catch (Exception exc)
			{
				if (TraceSwitches.General.TraceError)
					Trace.WriteLine(string.Format ( "ReadRegVersionStr: {0}!", exc.ToString() ), "HMI");
			}
			finally
			{
				if (kpsKey != null)
					kpsKey.Close();
			}
			return verString;
		}
	}
}
