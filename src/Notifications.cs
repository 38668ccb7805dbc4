/*
 * Asks once, through a queued overlay, whether the player wants daily reminder notifications and
 * stores the answer. When reminders are on, it schedules three localized local notifications at
 * fixed delays measured in hours.
 */
using UnityEngine;

public class Notifications
{
    static System.Action<int> aid;
    
    public static void AskDailyNote()
    {
        if (!SaveLoadManager.Instance.GetDailyNoteAsked())
        {
            // Button indices follow the array order: 0 is the "no" label and 1 is the "yes" label.
            OverlayManager.Instance.QueueOverlay(new OverlayInfo(
                I2.Loc.ScriptLocalization.Get("_NOTI_DAY_ASK_TITLE"),
                I2.Loc.ScriptLocalization.Get("_NOTI_DAY_ASK_BODY"),
                new string[] { I2.Loc.ScriptLocalization.Get("_NOTI_DAY_ASK_NO"), I2.Loc.ScriptLocalization.Get("_NOTI_DAY_ASK_YES") },
                (int button)=>{
                    // The asked flag is recorded for any button pressed, before the answer is
                    // checked.
                    SaveLoadManager.Instance.SetDailyNoteAsked();
                    if (button == 0)
                    {
                        SaveLoadManager.Instance.SetDailyNoteOff();
                    }
                    else if (button == 1)
                    {
                        SaveLoadManager.Instance.SetDailyNoteOn();
                        // Scheduling happens right after opting in, so the reminders start without
                        // waiting for another call.
                        ResetLocalPush();
                    }
                }));
        }
    }

    public static void ResetLocalPush()
    {
        // Nothing is scheduled when either CodeManager check returns true, even if daily notes are
        // on.
        if (CodeManager.Instance.CodeHideReview() || CodeManager.Instance.CodeHideGameCenter())
            return;
        Debug.Log("ResetLocalPush");
        if (SaveLoadManager.Instance.GetDailyNoteOn())
        {
            // The three delays are 47, 119 and 671 hours, each under its own localized title and
            // message.
            SendPush(I2.Loc.ScriptLocalization.Get("_NOTI_1_TITLE"), I2.Loc.ScriptLocalization.Get("_NOTI_1_MESSAGE"), 47);
            SendPush(I2.Loc.ScriptLocalization.Get("_NOTI_2_TITLE"), I2.Loc.ScriptLocalization.Get("_NOTI_2_MESSAGE"), 119);
            SendPush(I2.Loc.ScriptLocalization.Get("_NOTI_3_TITLE"), I2.Loc.ScriptLocalization.Get("_NOTI_3_MESSAGE"), 671);
        }
    }
    
    static void SendPush(string title, string body, float hours)
    {
        // Ids 1 to 3 follow the delays, as AdvertManager schedules them, so a reschedule replaces
        // the same three reminders.
        int id = hours < 48 ? 1 : (hours < 120 ? 2 : 3);
        // Hours are converted to rounded milliseconds. Example: 47 h × 3600 × 1000 = 169,200,000
        // ms with id 1; 119 h gives id 2 and 671 h gives id 3.
        LocalNotification.SendNotification(id, (long)System.Math.Round(hours * 60.0 * 60.0 * 1000), title, body, new Color32(0xff, 0x44, 0x44, 255), false, false, false, "app_icon");
    }
}
