/*
 * Opens or saves a named desktop window layout through LayoutManager. CreateResponse pulls the
 * layout name from the request properties, lowercases it and stores it, possibly as null, under
 * the LayoutName entity key. ExecuteResponse routes LoadLayout to OpenLayout and SaveLayout to
 * SaveLayout. Both read the stored name back, refuse a blank one and turn the manager's boolean
 * result into a spoken response.
 */
namespace Evritra.Voice.Client.SkillModules.Modules
{
    using Evritra.Voice.ActionEngine.WindowManagement;
    using Evritra.Voice.Common;
    using Evritra.Voice.DataModels;
    using Evritra.Voice.DataModels.Names;
    using Evritra.Voice.Localization.Skills;
    using System.Linq;

    /// <summary>
    /// DesktopLayout module for opening and saving desktop layouts
    /// </summary>
    internal class DesktopLayoutModule : ClientSkillModule
    {
        private const string ClassName = "DesktopLayoutModule";

        /// <summary>
        /// Gets the name of the module.
        /// </summary>
        /// <value>
        /// The name of the module.
        /// </value>
        public override string ModuleName => "DesktopLayout";

        /// <summary>
        /// Processes the DCCS response.
        /// </summary>
        /// <param name="dccsData">The DCCS data.</param>
        protected override void CreateResponse(DCCSResponseData dccsData)
        {
            // Skips LayoutName properties whose first value is blank and takes the first one left;
            // invariant lowercasing makes "Work" and "WORK" the same layout, and no match yields
            // null.
            string layoutName = dccsData?.Properties?
                .Where(e => e.Key.Equals(PropertyNames.LayoutName, System.StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(e.Values?[0]))
                .FirstOrDefault()?.Values[0].ToLowerInvariant();

            // The entry is added even when null, so both handlers can index it without a
            // missing-key case.
            EntityValues.Add(NonWidgetEntities.LayoutName.ToString(), layoutName);
        }

        /// <summary>
        /// Opens or saves the named layout.
        /// </summary>
        /// <param name="dccsData">The DCCS data.</param>
        /// <returns>
        /// The skill result.
        /// </returns>
        protected override SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            SkillModuleResult info;
            // Action names compare case-insensitively; SaveLayout is matched through nameof of the
            // method, so renaming that method changes which action is accepted.
            if (dccsData.Action.Equals("LoadLayout", System.StringComparison.OrdinalIgnoreCase))
            {
                info = OpenLayout();
            }
            else if (dccsData.Action.Equals(nameof(SaveLayout), System.StringComparison.OrdinalIgnoreCase))
            {
                info = SaveLayout();
            }
            else
            {
                Logger.Instance.Warn(ClassName, nameof(ExecuteResponse), "Response not implemented.");
                info = new SkillModuleResult
                {
                    Response = SpeechStrings.ErrorResponse,
                    Result = ProcessResult.NotSuccessful
                };
            }

            return info;
        }

        private SkillModuleResult SaveLayout()
        {
            var info = new SkillModuleResult();
            // A null name from CreateResponse casts to a null string and takes the blank branch.
            string layoutName = (string)EntityValues[NonWidgetEntities.LayoutName.ToString()];
            if (string.IsNullOrWhiteSpace(layoutName))
            {
                Logger.Instance.Info(ClassName, nameof(SaveLayout), "No layoutName given, nothing to be done.");

                // The blank name is still formatted into the message, so it shows an empty name.
                info.Response = string.Format(SpeechStrings.WindowManagement_NoLayout, layoutName);
                info.Result = ProcessResult.NotSuccessful;
            }
            else
            {
                Logger.Instance.Info(ClassName, nameof(SaveLayout), $"Saving layout to {layoutName}");

                // The name was lowercased in CreateResponse, so the layout is saved under its
                // lowercase form.
                if (LayoutManager.Instance.TrySaveCurrentLayout(layoutName))
                {
                    info.Response = string.Format(SpeechStrings.WindowManagement_SaveLayout, layoutName);
                    info.Result = ProcessResult.Successful;
                }
                else
                {
                    info.Response = string.Format(SpeechStrings.WindowManagement_SaveLayoutError, layoutName);
                    info.Result = ProcessResult.NotSuccessful;
                }
            }

            return info;
        }

        private SkillModuleResult OpenLayout()
        {
            var info = new SkillModuleResult();
            string layoutName = (string)EntityValues[NonWidgetEntities.LayoutName.ToString()];
            if (string.IsNullOrWhiteSpace(layoutName))
            {
                Logger.Instance.Info(ClassName, nameof(OpenLayout), "No layoutName given, nothing to be done.");

                info.Response = string.Format(SpeechStrings.WindowManagement_NoLayout, layoutName);
                info.Result = ProcessResult.NotSuccessful;
            }
            else if (LayoutManager.Instance.TryOpenLayoutWithName(layoutName, out int failedLaunchItems, true, true))
            {
                // Only the opened message is spoken; the displayed Response gets the failed-launch
                // note appended, so with 2 failed items it is the opened text followed by
                // WindowManagement_FailedLaunch formatted with 2.
                info.SpokenResponse = string.Format(SpeechStrings.WindowManagement_OpenLayout, layoutName);
                info.Response = info.SpokenResponse;
                if (failedLaunchItems > 0)
                {
                    info.Response += string.Format(SpeechStrings.WindowManagement_FailedLaunch, failedLaunchItems);
                }

                info.Result = ProcessResult.Successful;
            }
            else
            {
                Logger.Instance.Info(ClassName, nameof(OpenLayout), $"Unable to open layout");
                // A failed open reuses the no-layout message, so to the user it sounds the same as
                // an unknown name.
                info.Response = string.Format(SpeechStrings.WindowManagement_NoLayout, layoutName);
                info.Result = ProcessResult.NotSuccessful;
            }

            return info;
        }

        /// <summary>
        /// ToString of its single member supplies the key "LayoutName" that CreateResponse and both
        /// handlers share.
        /// </summary>
        private enum NonWidgetEntities
        {
            LayoutName
        }
    }
}
