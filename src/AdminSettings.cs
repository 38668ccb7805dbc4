/*
 * Holds a process-wide admin flag and password as public static fields; SetIsAdmin overwrites
 * both, so calling it without a password stores null.
 */
using UnityEngine;

public class AdminSettings
{
    public static bool IsAdmin = false;
    public static string AdminPassword = string.Empty;

    public static bool GetIsAdmin()
    {
        return IsAdmin;
    }
    
    public static void SetIsAdmin(bool value, string password = null)
    {
        AdminPassword = password;
        IsAdmin = value;
    }
}
