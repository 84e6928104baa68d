/*
 * Turns a SaveRepairReport into what the player is told. Show and ShowLate are coroutines that log
 * the details first. They then wait, for at most ten seconds of real time, until the notification
 * UI's private timer shows that an earlier notification has finished. Show also waits for the
 * cursor menu to close when a dialog is wanted, then hands over to Present, which tries
 * SaveRepairDialog and falls back to a notification; ShowLate only ever shows a notification.
 * Errors while showing are logged rather than thrown, so the coroutine ends without breaking the
 * caller.
 */
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZenraVo.Runtime
{
    //Tells the player what loading a save repaired: the details go to the log, the summary to a
    //dialog or the game's notification.
    internal static class SaveRepairNotice
    {
        //The notification UI's remaining display time.
        private static readonly AccessTools.FieldRef<NotificationUi, float> NotificationTimer =
            AccessTools.FieldRefAccess<NotificationUi, float>("timer");

        //How long the notification stays up.
        private const float ShownSeconds = 10f;

        //How long it will wait for an earlier notification to run out before showing anyway.
        private const float MaxWaitSeconds = 10f;

        //Logs the details of a repair, then waits for the notification UI to be free and, if a dialog
        //is wanted, for the cursor menu to close, before presenting the summary.
        public static IEnumerator Show(SaveRepairReport report)
        {
            // An empty report has no losses, duplicates, markets or taken-out items, so not even
            // the log gets a line.
            if (report.IsEmpty)
            {
                yield break;
            }

            Plugin.Log.LogWarning(SaveRepairText.Details(report));

            // A report with only taken-out items is logged but shown nowhere.
            if (!report.HasSummary)
            {
                yield break;
            }

            // Real time since startup keeps counting when time scale is zero.
            float giveUpAt = Time.realtimeSinceStartup + MaxWaitSeconds;
            while (IsNotificationShown() && Time.realtimeSinceStartup < giveUpAt)
            {
                yield return null;
            }

            // This wait has no time limit, unlike the one above.
            while (AsksForDialog(report) && GameState.inCursorMenu)
            {
                yield return null;
            }

            try
            {
                Present(report);
            }
            catch (Exception exception)
            {
                Plugin.Log.LogError("Could not show what was repaired in the save: " + exception);
            }
        }

        //A dialog when there is anything lost to act on, the game's notification if one could not be
        //opened or none was wanted.
        public static void Present(SaveRepairReport report)
        {
            // Open also returns true when a dialog is already up, and then no notification is
            // added.
            if (AsksForDialog(report) && SaveRepairDialog.Open(report))
            {
                return;
            }

            NotificationFit.Show(SaveRepairText.NoticeChoices(report), ShownSeconds);
        }

        //Logs what was removed once an owner's items loaded, and shows it as a notification if
        //anything was lost.
        public static IEnumerator ShowLate(SaveRepairReport report, SaveableObject owner)
        {
            Plugin.Log.LogWarning(SaveRepairText.LateDetails(report));

            // Only losses reach the player; everything else stays in the log.
            if (!report.HasLosses)
            {
                yield break;
            }

            float giveUpAt = Time.realtimeSinceStartup + MaxWaitSeconds;
            while (IsNotificationShown() && Time.realtimeSinceStartup < giveUpAt)
            {
                yield return null;
            }

            try
            {
                NotificationFit.Show(new List<IList<string>>
                    {
                        SaveRepairText.LateNotice(report, owner)
                    },
                    ShownSeconds);
            }
            catch (Exception exception)
            {
                Plugin.Log.LogError("Could not show what was removed when the items loaded: " + exception);
            }
        }

        //Whether what was repaired is worth asking the player about, unless the dialog is turned off
        //in the configuration.
        private static bool AsksForDialog(SaveRepairReport report)
        {
            return report.HasLosses && !ZenraVo.Configuration.ModConfig.SkipRepairDialog.Value;
        }

        //Whether the game's notification is still showing, going by its timer.
        private static bool IsNotificationShown()
        {
            // Any timer above zero counts as still showing.
            return NotificationUi.instance != null && NotificationTimer(NotificationUi.instance) > 0.0f;
        }
    }
}
