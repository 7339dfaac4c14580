/*
 * Saves, restores and edits named settings profiles by voice. CreateResponse stores the first
 * non-blank Profile property value in EntityValues. ExecuteResponse routes ApplyProfile,
 * SaveProfile and EditProfile to handlers that each read that name back and fail with a no-profile
 * reply when it is blank. Otherwise they act through the SettingProfileController singleton. Save
 * and edit return a SettingProfileResult asking for the profile UI with the name; apply does not,
 * and unknown actions get the default response as UNSUPPORTED.
 */
using System;
using System.Linq;

using Evritra.Voice.ActionEngine.DesktopSettings;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.DataModels.Names;
using Evritra.Voice.Localization.Skills;

namespace Evritra.Voice.Client.SkillModules.Modules
{
    /// <summary>
    /// Adds UI hints to the plain result: ShowUI says the caller should open the profile UI, and
    /// ProfileName says which profile to show.
    /// </summary>
    public class SettingProfileResult : SkillModuleResult
    {
        public bool ShowUI { get; set; }

        public string ProfileName { get; set; }
    }

    internal class SettingProfileModule : ClientSkillModule
    {
        private const string className = nameof(SettingProfileModule);
        public override string ModuleName => "SettingsProfile";

        /// <summary>
        /// Restores a stored profile. It fails with a not-found message when no list is loaded or
        /// the name is not a key in it, so name matching follows the list's own key comparison.
        /// </summary>
        private SettingProfileResult OpenSettingProfile()
        {
            SettingProfileResult result = new SettingProfileResult();

            // Setting with profile name given, just applying settings
            string profileName = (string)EntityValues[PropertyNames.Profile];
            if (string.IsNullOrWhiteSpace(profileName))
            {
                Logger.Instance.Warn(className, className, $"{nameof(SettingProfile)}: No name given");
                result.Response = SpeechStrings.SettingProfile_NoProfile;
                result.Result = ProcessResult.FAILURE;
            }
            else
            {
                Logger.Instance.Info(className, className, $"{nameof(SettingProfile)}: Open Profile {profileName}");
                if (SettingProfileController.Instance.ProfileList == null || !SettingProfileController.Instance.ProfileList.ContainsKey(profileName))
                {
                    result.Response = string.Format(SpeechStrings.SettingProfile_ProfileNotFound, profileName);
                    result.Result = ProcessResult.FAILURE;
                }
                else
                {
                    SettingProfileController.Instance.ProfileList[profileName].RestoreSettings();
                    // Response -- No need to show UI
                    result.Response = string.Format(SpeechStrings.SettingProfile_RestoreProfile, profileName);
                    result.Result = ProcessResult.SUCCESS;
                }
            }
            return result;
        }

        /// <summary>
        /// Captures the current settings with SettingProfile.Create and hands them to the
        /// controller under the spoken name; the reply then asks for the UI on that profile.
        /// </summary>
        private SettingProfileResult SaveSettingProfile()
        {
            SettingProfileResult result = new SettingProfileResult();

            string profileName = (string)EntityValues[PropertyNames.Profile];
            if (string.IsNullOrWhiteSpace(profileName))
            {
                Logger.Instance.Warn(className, nameof(ExecuteResponse), $"{nameof(SettingProfile)}: No name given");
                result.Response = SpeechStrings.SettingProfile_NoProfile;
                result.Result = ProcessResult.FAILURE;
            }
            else
            {
                Logger.Instance.Info(className, nameof(ExecuteResponse), $"{nameof(SettingProfile)}: Saving profile to {profileName}");

                // save the setting profile and display the Setting Profile UI
                var profile = SettingProfile.Create();
                SettingProfileController.Instance.AddProfile(profile, profileName, true);

                // Response
                result.Response = string.Format(SpeechStrings.SettingProfile_SaveProfile, profileName);
                result.Result = ProcessResult.SUCCESS;

                result.ShowUI = true;
                result.ProfileName = profileName;
            }

            return result;
        }

        /// <summary>
        /// Changes nothing itself; it only succeeds with ShowUI set so the UI opens on the named
        /// profile for editing.
        /// </summary>
        private SettingProfileResult EditSettingProfile()
        {
            SettingProfileResult result = new SettingProfileResult();

            string profileName = (string)EntityValues[PropertyNames.Profile];
            if (string.IsNullOrWhiteSpace(profileName))
            {
                Logger.Instance.Warn(className, nameof(ExecuteResponse), $"{nameof(SettingProfile)}: No name given");
                result.Response = SpeechStrings.SettingProfile_NoProfile;
                result.Result = ProcessResult.FAILURE;
            }
            else
            {
                Logger.Instance.Info(className, nameof(ExecuteResponse), $"{nameof(SettingProfile)}: Editting profile {profileName}");

                result.Response = string.Format(SpeechStrings.SettingProfile_EditProfile, profileName);
                result.Result = ProcessResult.SUCCESS;
                result.ShowUI = true;
                result.ProfileName = profileName;
            }

            return result;
        }

        protected override void CreateResponse(DCCSResponseData dccsData)
        {
            // The key match is exact and case-sensitive, unlike the action matching, and entries
            // whose first value is blank are skipped; each matching entry is expected to have at
            // least one value.
            string profileName = dccsData.Properties.Where(e => e.Key == PropertyNames.Profile && !string.IsNullOrWhiteSpace(e.Values[0])).Select(e => e.Values[0]).FirstOrDefault();

            if (!string.IsNullOrWhiteSpace(profileName))
            {
                EntityValues.Add(PropertyNames.Profile, profileName);
            }
        }

        /// <summary>
        /// Actions are matched case-insensitively; the chosen handler's result replaces the empty
        /// one created here.
        /// </summary>
        protected override SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            SettingProfileResult result = new SettingProfileResult();

            if (dccsData.Action.Equals("ApplyProfile", StringComparison.OrdinalIgnoreCase))
            {
                result = this.OpenSettingProfile();
            }
            else if (dccsData.Action.Equals("SaveProfile", StringComparison.OrdinalIgnoreCase))
            {
                result = this.SaveSettingProfile();
            }
            else if (dccsData.Action.Equals("EditProfile", StringComparison.OrdinalIgnoreCase))
            {
                result = this.EditSettingProfile();
            }
            else
            {
                Logger.Instance.Error(className, nameof(ExecuteResponse), "Failed to match a specific action....");
                result.Response = SpeechStrings.DefaultResponse;
                result.Result = ProcessResult.UNSUPPORTED;
            }

            return result;
        }
    }
}
