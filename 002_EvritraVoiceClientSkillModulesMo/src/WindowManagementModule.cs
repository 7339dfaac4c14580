/*
 * Turns a recognized window-management request into an action on the desktop and a spoken reply.
 * CreateResponse must run before ExecuteResponse for the same request. CreateResponse sorts the
 * request's direction and monitor-enumeration properties into EntityValues, and the handlers read
 * them back by key with casts. ExecuteResponse picks a handler from the action name; the handlers
 * get the target window and monitor list from the WindowManager singleton and layout restoration
 * from LayoutManager. Monitor indexes are zero-based, -1 means no monitor was chosen (use the
 * window's current one), and replies speak index + 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Evritra.Voice.ActionEngine.WindowManagement;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.DataModels.Names;
using Evritra.Voice.Localization.Skills;

namespace Evritra.Voice.Client.SkillModules.Modules
{
    /// <summary>
    /// Window management module
    /// </summary>
    internal class WindowManagementModule : ClientSkillModule
    {
        /// <summary>
        /// Keys for EntityValues: each member's ToString() name ("IdxMonitor", "DirectionList") is
        /// the key written in BuildEntityValues and read back by the handlers, so renaming a member
        /// changes the key on both sides at once.
        /// </summary>
        private enum Entities
        {
            /// <summary>
            /// Zero-based monitor index stored as an int; -1 means no monitor was chosen.
            /// </summary>
            IdxMonitor,
            /// <summary>
            /// Direction words from the request, kept in the order they were found.
            /// </summary>
            DirectionList
        };

        /// <summary>
        /// Name of this module
        /// </summary>
        private const string className = "WindowManagementModule";

        /// <summary>
        /// Gets the name of the module.
        /// </summary>
        /// <value>
        /// The name of the module.
        /// </value>
        public override string ModuleName
        {
            // Separate from className, which is only the source name passed to the logger.
            get { return "WindowManagement"; }
        }

        /// <summary>
        /// Create the Execute response based on processing the LUIS response.
        /// </summary>
        protected override void CreateResponse(DCCSResponseData dccsData)
        {
            // Build up values for properties in our specific way
            BuildEntityValues(dccsData);
        }

        /// <summary>
        /// Execute the resulting intent 
        /// </summary>
        /// <returns>Response class containing the spoken response for the client and the module's specific results</returns>
        protected override SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            // Default result; every branch below either replaces it with a handler's result or
            // fills it in directly.
            SkillModuleResult response = new SkillModuleResult();

            // Only minimizing is permitted in tablet mode
            if (WindowManager.Instance.TabletModeEnabled &&
                !dccsData.Action.Equals("MinimizeWindow", StringComparison.OrdinalIgnoreCase))
            {
                // In tablet mode any action other than MinimizeWindow is refused before dispatch,
                // and the action name is inserted into the localized message.
                response.Response = string.Format(SpeechStrings.WindowManagement_TabletMode, dccsData.Action);
                response.Result = ProcessResult.Failed;

                // Returning here skips all handlers, so no window is touched.
                return response;
            }

            // Action names are compared case-insensitively. "Restore" chooses between window and
            // layout restore itself, while "RestoreWindow" and "RestoreMonitor" go straight to one
            // of them; both move actions share MoveWindow, which tells them apart.
            if (dccsData.Action.Equals("SnapWindow", StringComparison.OrdinalIgnoreCase))
                response = SnapWindow();
            else if (dccsData.Action.Equals("MaximizeWindow", StringComparison.OrdinalIgnoreCase))
                response = MaximizeWindow();
            else if (dccsData.Action.Equals("MinimizeWindow", StringComparison.OrdinalIgnoreCase))
                response = MinimizeWindow();
            else if (dccsData.Action.Equals("MoveWindowToMonitorLocation", StringComparison.OrdinalIgnoreCase) ||
                        dccsData.Action.Equals("MoveWindowToDirection", StringComparison.OrdinalIgnoreCase))
                response = MoveWindow(dccsData);
            else if (dccsData.Action.Equals("Restore", StringComparison.OrdinalIgnoreCase))
                response = Restore();
            else if (dccsData.Action.Equals("RestoreWindow", StringComparison.OrdinalIgnoreCase))
                response = RestoreWindow();
            else if (dccsData.Action.Equals("RestoreMonitor", StringComparison.OrdinalIgnoreCase))
                response = RestoreLayoutReplug();
            else if (dccsData.Action.Equals("ShowDesktop", StringComparison.OrdinalIgnoreCase))
                response = ShowDesktop();
            // Response not implemented
            else
            {
                // Any action name not matched above ends here with a warning and the generic error
                // reply.
                Logger.Instance.Warn(className, nameof(ExecuteResponse),
                    "WindowMgmt: Response not implemented.");

                response.Response = SpeechStrings.ErrorResponse;
                response.Result = ProcessResult.Failed;
            }

            return response;
        }

        /// <summary>
        /// Create a property values in the form that we normally use.
        /// </summary>
        private void BuildEntityValues(DCCSResponseData dccsData)
        {
            // Only the first value of each Direction or MonitorEnumeration property is kept, so a
            // property with null Values adds a null entry; properties with other keys are only
            // logged.
            List<string> directions = new List<string>();
            List<string> monitorEnums = new List<string>();

            // Sort the entities into our different entities
            foreach (PropertyData property in dccsData.Properties)
            {
                // Keys are matched case-insensitively against the PropertyNames constants.
                if (property.Key.Equals(PropertyNames.Direction, StringComparison.OrdinalIgnoreCase))
                    directions.Add(property.Values?.FirstOrDefault());
                else if (property.Key.Equals(PropertyNames.MonitorEnumeration, StringComparison.OrdinalIgnoreCase))
                    monitorEnums.Add(property.Values?.FirstOrDefault());
                else
                    Logger.Instance.Info(className, nameof(BuildEntityValues),
                        "Found entity " + property.Values?[0] + " given, ignoring it");
            }

            // Assemble the different monitor selections found in monitorEnums
            int idxMonitor;
            // If several monitor enumerations were heard, only the last is parsed, ignoring case;
            // if it does not parse as a MonitorEnumeration, the code falls through to the next
            // branches as if none was given.
            MonitorEnumeration monitorEnum;

            // Monitor selection from user must be interpreted
            if (monitorEnums.Count > 0 && Enum.TryParse(monitorEnums.LastOrDefault(), true, out monitorEnum))
                idxMonitor = WindowManager.Instance.GetMonitorIdxFromEnumeration(monitorEnum);
            // Maximizing window should use the direction as monitor selection
            else if (dccsData.Action.Equals("MaximizeWindow", StringComparison.OrdinalIgnoreCase))
            {
                // For MaximizeWindow with no usable monitor enumeration, the last direction word
                // chooses the monitor: directions ["left"] become whatever index WindowManager
                // returns for "left". The list is then replaced by an empty one, so DirectionList
                // is stored empty for this action.
                string monDirection = directions.LastOrDefault();
                idxMonitor = WindowManager.Instance.GetMonitorIdxFromDirection(monDirection);
                directions = new List<string>();
            }
            // Else no monitor is selected
            else
                idxMonitor = -1;

            // Save the values into our internal structure
            EntityValues.Add(Entities.IdxMonitor.ToString(), idxMonitor);
            // Both keys are added on each call and stored as objects, so handlers cast them back
            // to int and List<string>.
            EntityValues.Add(Entities.DirectionList.ToString(), directions);
        }

        /// <summary>
        /// Picks a restore from WindowManager's two recency flags: neither set gives the ambiguity
        /// reply, exactly one set picks that kind of restore, and both set defer to LastAction.
        /// </summary>
        private SkillModuleResult Restore()
        {
            SkillModuleResult response = new SkillModuleResult();

            //
            // Disambiguate Restore on window vs restore of layout - current solution:
            // use the more recently seen event in the restore request
            //
            if (!WindowManager.Instance.IsRecentReplug && !WindowManager.Instance.IsRecentWindowManipulation)
            {
                // With no recent replug and no recent window change there is nothing to choose by,
                // so the request fails with the ambiguity message.
                response.Response = string.Format(SpeechStrings.WindowManagement_RestoreAmbiguous);
                response.Result = ProcessResult.Failed;
            }
            else if (WindowManager.Instance.IsRecentReplug && WindowManager.Instance.IsRecentWindowManipulation)
            {
                // With both events recent, LastAction decides; any LastAction value other than
                // LayoutReplug or Window leaves the empty result created above, which is returned
                // unchanged.
                if (WindowManager.Instance.LastAction == RestoreAction.LayoutReplug)
                    response = RestoreLayoutReplug();
                else if (WindowManager.Instance.LastAction == RestoreAction.Window)
                    response = RestoreWindow();
            }
            else if (WindowManager.Instance.IsRecentReplug)
                response = RestoreLayoutReplug();
            else
                response = RestoreWindow();

            return response;
        }

        /// <summary>
        /// Checks run in order: window found, already maximized where asked, monitor index in
        /// range, then the maximize attempt.
        /// </summary>
        private SkillModuleResult MaximizeWindow()
        {
            SkillModuleResult response = new SkillModuleResult();

            // Relies on BuildEntityValues having stored this key for the current request.
            int idxMonitor = (int)EntityValues[Entities.IdxMonitor.ToString()];

            // Extract window
            WindowWrapper window = WindowManager.Instance.GetReleventForegroundWindow();
            if (window == null)
            {
                Logger.Instance.Error(className, nameof(MaximizeWindow),
                    "Cannot extract which window to maximize, abort!");

                response.Response = SpeechStrings.WindowManagement_WindowExtractionError;
                response.Result = ProcessResult.Failed;

                return response;
            }

            // Window to be moved is already maximized on given monitor or on current monitor
            if (window.ShowState.ToString() == "ShowMaximized" && (idxMonitor == -1 || idxMonitor == window.IdxMonitor))
            {
                // ShowState is compared by its ToString() name. A maximized window counts as
                // already done when no monitor was asked for or the asked monitor is its own, and
                // that returns success without acting.
                Logger.Instance.Info(className, nameof(MaximizeWindow), " Window already maximized on this screen!");

                response.Response = SpeechStrings.WindowManagement_AlreadyMaximized;
                response.Result = ProcessResult.Success;

                return response;
            }

            // Invalid monitor number given, abort
            if (idxMonitor >= WindowManager.Instance.GetMonitorList().Count)
            {
                // Only the upper bound is checked, since negative means the current monitor; with
                // two monitors, index 2 (spoken "monitor 3") fails here.
                Logger.Instance.Error(className, nameof(MaximizeWindow),
                    $" {idxMonitor} is an invalid monitor number, abort!");

                response.Response = SpeechStrings.WindowManagement_WrongMonitorNumber;
                response.Result = ProcessResult.Failed;

                return response;
            }

            // Do the movement
            if (WindowManager.Instance.TryMaximizeWindowOn(window, idxMonitor))
            {
                // The reply names the current monitor for a negative index, otherwise the 1-based
                // number: index 0 is spoken as monitor 1.
                response.Response = string.Format(SpeechStrings.WindowManagement_MaximizingWindow,
                    idxMonitor < 0 ? SpeechStrings.WindowManagement_CurrentMonitor : string.Format(SpeechStrings.WindowManagement_MonitorNumber, idxMonitor + 1));
                response.Result = ProcessResult.Success;
            }
            else
            {
                response.Response = string.Format(SpeechStrings.WindowManagement_MaximizingError);
                response.Result = ProcessResult.Failed;
            }
            return response;
        }

        /// <summary>
        /// Serves both move actions; the monitor index and direction list come from
        /// BuildEntityValues.
        /// </summary>
        private SkillModuleResult MoveWindow(DCCSResponseData dccsData)
        {
            SkillModuleResult response = new SkillModuleResult();

            // For MoveWindowToDirection the comparison below discards any monitor enumeration, so
            // only directions apply to the current monitor.
            int idxMonitor = (int)EntityValues[Entities.IdxMonitor.ToString()];
            List<string> directions = (List<string>)EntityValues[Entities.DirectionList.ToString()];

            // If the MoveWindowToDirection intent was found, then ignore the monitorEnumeration monitor selection
            if (dccsData.Action == "MoveWindowToDirection")
                idxMonitor = -1;

            // Invalid monitor number given, abort
            var monitorCount = WindowManager.Instance.GetMonitorList().Count;
            // Same upper-bound-only check as in MaximizeWindow; it runs before the window lookup,
            // so a bad monitor number fails even when no window could be found.
            if (idxMonitor >= monitorCount)
            {
                Logger.Instance.Error(className, nameof(MoveWindow),
                    $"{idxMonitor} is an invalid monitor number, abort!");

                response.Response = SpeechStrings.WindowManagement_WrongMonitorNumber;
                response.Result = ProcessResult.Failed;
                return response;
            }

            // No direction or monitor given, abort
            if (directions.Count == 0 && idxMonitor < 0)
            {
                // A move needs at least one direction or a chosen monitor.
                Logger.Instance.Warn(className, nameof(MoveWindow), $"No direction and no monitor specified, nothing to be done");

                response.Response = SpeechStrings.WindowManagement_IncompleteMove;
                response.Result = ProcessResult.Failed;
                return response;
            }

            // Extract window to be moved
            WindowWrapper window = WindowManager.Instance.GetReleventForegroundWindow();
            if (window == null)
            {
                Logger.Instance.Error(className, nameof(MoveWindow), "Cannot extract window to be moved");

                response.Response = SpeechStrings.WindowManagement_WindowExtractionError;
                response.Result = ProcessResult.Failed;
                return response;
            }
            Logger.Instance.Info(className, nameof(MoveWindow), $"Selecting window " +
                                                 $"{window.ProcessName}+{window.WindowClassName}+{window.WindowText}");

            // Assemble the reply phrase so UI can show correct action taken
            if (directions.Count == 0 && idxMonitor < monitorCount)
            {
                // After the range check above, idxMonitor < monitorCount always holds, so this
                // branch means a monitor with no directions.
                Logger.Instance.Info(className, nameof(MoveWindow), $"Moving window to monitor {idxMonitor + 1}");

                response.Response = string.Format(SpeechStrings.WindowManagement_MovingWindowTo, string.Format(SpeechStrings.WindowManagement_MonitorNumber, idxMonitor + 1));
            }
            else if (directions.Count > 0 && idxMonitor < 0)
            {
                Logger.Instance.Info(className, nameof(MoveWindow), "Moving window to " + string.Join(" ", directions) + " of current monitor");
                // With directions but no monitor, the window's own monitor index is substituted,
                // so MoveWindowToDirections always receives a real index; directions ["top",
                // "left"] appear in the reply as "top left".
                idxMonitor = window.IdxMonitor;

                response.Response = string.Format(SpeechStrings.WindowManagement_MovingWindowTo, string.Join(" ", directions));
            }
            else if (directions.Count > 0 && idxMonitor < monitorCount)
            {
                // Directions and a monitor together: the reply names the joined directions and the
                // 1-based monitor number.
                Logger.Instance.Info(className, nameof(MoveWindow), $"Moving window to {string.Join(" ", directions)} of monitor {idxMonitor + 1}");

                response.Response = string.Format(SpeechStrings.WindowManagement_MoveWindowToLocationOf, string.Join(" ", directions), idxMonitor + 1);
            }

            // Move window
            WindowManager.Instance.MoveWindowToDirections(window, idxMonitor, directions);
            Logger.Instance.Info(className, nameof(MoveWindow), "Finished moving window " +
                                                 $"{window.ProcessName}+{window.WindowClassName}+{window.WindowText}");

            // Success is set once MoveWindowToDirections returns.
            response.Result = ProcessResult.Success;
            return response;
        }

        /// <summary>
        /// The only action still allowed in tablet mode; it acts on the relevant foreground window.
        /// </summary>
        private SkillModuleResult MinimizeWindow()
        {
            SkillModuleResult response = new SkillModuleResult();

            // Prefix added to this method's log messages.
            string moduleStr = "WindowMgmt.MinimizeWindow";

            // Extract window
            WindowWrapper window = WindowManager.Instance.GetReleventForegroundWindow();

            if (window == null)
            {
                Logger.Instance.Warn(className, nameof(MinimizeWindow), $"{moduleStr}: " +
                                                        "Cannot extract which window to maximize");

                response.Response = SpeechStrings.WindowManagement_WindowExtractionError;
                response.Result = ProcessResult.Failed;
            }
            else
            {
                Logger.Instance.Info(className, nameof(MinimizeWindow), $"{moduleStr}: " +
                                                     $"Selecting window {window.ProcessName}+{window.WindowClassName}+{window.WindowText}");

                // Whenever a window was found, the reply is the minimizing message.
                window.Minimize();

                response.Response = SpeechStrings.WindowManagement_Minimizing;
                response.Result = ProcessResult.Success;
            }

            return response;
        }

        private SkillModuleResult ShowDesktop()
        {
            SkillModuleResult response = new SkillModuleResult();

            // This handler has no failure branch; the reply is always the show-desktop message.
            WindowManager.Instance.ShowDesktop();

            response.Response = SpeechStrings.WindowManagement_ShowDesktop;
            response.Result = ProcessResult.Success;

            return response;
        }

        /// <summary>
        /// Success or failure follows the boolean from LayoutManager.LoadLayoutReplug, where false
        /// gives the no-layout reply; reached from "RestoreMonitor" and from Restore.
        /// </summary>
        private SkillModuleResult RestoreLayoutReplug()
        {
            SkillModuleResult response = new SkillModuleResult();

            if (LayoutManager.Instance.LoadLayoutReplug())
            {
                response.Response = SpeechStrings.WindowManagement_RestoreLayoutReplug;
                response.Result = ProcessResult.Success;
            }
            else
            {
                response.Response = SpeechStrings.WindowManagement_NoLayoutReplug;
                response.Result = ProcessResult.Failed;
            }

            return response;
        }

        /// <summary>
        /// Restores the relevant foreground window; window.Restore() returning false gives the
        /// no-information reply.
        /// </summary>
        private SkillModuleResult RestoreWindow()
        {
            SkillModuleResult response = new SkillModuleResult();

            WindowWrapper window = WindowManager.Instance.GetReleventForegroundWindow();

            if (window == null)
            {
                Logger.Instance.Warn(className, nameof(RestoreWindow),
                    "Cannot extract which window to restore");

                response.Response = SpeechStrings.WindowManagement_WindowExtractionError;
                response.Result = ProcessResult.Failed;
                return response;
            }

            Logger.Instance.Info(className, nameof(RestoreWindow),
                "Selecting window " +
                $"{window.ProcessName}+{window.WindowClassName}+{window.WindowText}");

            if (window.Restore())
            {
                response.Response = SpeechStrings.WindowManagement_RestoreWindow;
                response.Result = ProcessResult.Success;
            }
            else
            {
                Logger.Instance.Warn(className, nameof(RestoreWindow),
                    "No information available to restore this window ...");

                response.Response = SpeechStrings.WindowManagement_RestoreWindowNoInfo;
                response.Result = ProcessResult.Failed;
            }

            return response;
        }

        /// <summary>
        /// Only the last direction word is used as the snap location. Checks run in order:
        /// direction present, monitor index in range, window found; a monitor of -1 then becomes
        /// the window's current one.
        /// </summary>
        private SkillModuleResult SnapWindow()
        {
            SkillModuleResult response = new SkillModuleResult();

            string moduleStr = "WindowMgmt.SnapWindow";

            int idxMonitor = (int)EntityValues[Entities.IdxMonitor.ToString()];
            // The null-conditional guards a null list, and LastOrDefault on an empty list gives
            // null, which the whitespace check below rejects.
            String direction = ((List<string>)EntityValues[Entities.DirectionList.ToString()])?.LastOrDefault();

            // No direction specified, nothing to do, abort
            if (string.IsNullOrWhiteSpace(direction))
            {
                Logger.Instance.Info(className, nameof(SnapWindow), $"{moduleStr}: snap location not specified");

                response.Response = SpeechStrings.WindowManagement_SnapError;
                response.Result = ProcessResult.Failed;
                return response;
            }

            // Invalid monitor number given, abort
            if (idxMonitor >= WindowManager.Instance.GetMonitorList().Count)
            {
                Logger.Instance.Warn(className, nameof(SnapWindow), $"{moduleStr}: " +
                                                     $"{idxMonitor} is an invalid monitor number, abort!");

                response.Response = SpeechStrings.WindowManagement_WrongMonitorNumber;
                response.Result = ProcessResult.Failed;
                return response;
            }

            // Extract window
            WindowWrapper window = WindowManager.Instance.GetReleventForegroundWindow();

            if (window == null)
            {
                Logger.Instance.Info(className, nameof(SnapWindow), $"{moduleStr}: " +
                                                     $"Cannot extract which window to snap");

                response.Response = SpeechStrings.WindowManagement_WindowExtractionError;
                response.Result = ProcessResult.Failed;
                return response;
            }
            Logger.Instance.Info(className, nameof(SnapWindow), $"{moduleStr}: " +
                                                 $"Selecting window {window.WindowShortName}");

            // Monitor not specified; snap window to current one
            if (idxMonitor < 0)
            {
                // Replaces -1 with the window's own monitor so TrySnapWindowTo gets a real index.
                idxMonitor = window.IdxMonitor;
                Logger.Instance.Info(className, nameof(SnapWindow), $"{moduleStr}: Monitor not specified, using current monitor");

                response.Response = string.Format(SpeechStrings.WindowManagement_SnapLocation, direction);
            }
            else
            {
                // The monitor is spoken 1-based: index 1 becomes monitor 2.
                response.Response = string.Format(SpeechStrings.WindowManagement_SnapLocationOfMonitor, direction, (idxMonitor + 1));
            }

            // Log and do the move/snapping
            Logger.Instance.Info(className, nameof(SnapWindow), $"{moduleStr}: " +
                                                 $"to the {direction} of 0-indexed monitor {idxMonitor}");

            if (WindowManager.Instance.TrySnapWindowTo(window, idxMonitor, direction))
            {
                response.Result = ProcessResult.Success;
            }
            else
            {
                // On failure the location reply prepared above is replaced by the generic snap
                // error.
                response.Response = string.Format(SpeechStrings.WindowManagement_SnapError);
                response.Result = ProcessResult.Failed;
            }
            return response;
        }
    }
}
