/*
 * Routes model-side requests for logging, messages, texture loading, character refresh, time and
 * the current party through static delegates that the host code assigns. Callers use the wrapper
 * methods and properties, so model code does not depend directly on the host. Most wrappers
 * silently do nothing while their delegate is unassigned. The time and difficulty properties
 * instead need their sources assigned first.
 */
using System;
using PRIVIVAN.Model;

public static class MCPIF
{
    public delegate void loadtexcb(string filepath, PlayerCharacter target);
    public static loadtexcb loadCharpicTextureCB = null;
    public static void loadCharpicTexture(string filepath, PlayerCharacter target)
    {
        if (loadCharpicTextureCB != null)
        {
            loadCharpicTextureCB(filepath, target);
        }
    }

    public delegate void logcb(string text);
    public static logcb logErrorCB = null;
    
    public static void LogError(string text)
    {
        if (logErrorCB != null)
        {
            logErrorCB(text);
        }
    }

    public static logcb logWarningCB = null;
    public static void LogWarning(string text)
    {
        if (logWarningCB != null)
        {
            logWarningCB(text);
        }
    }

    public static logcb logMessageCB = null;
    public static void Log(string text)
    {
        if (logMessageCB != null)
        {
            logMessageCB(text);
        }
    }

    public static logcb showMessageCB = null;
    public static void showMessage(string text)
    {
        if (showMessageCB != null)
        {
            showMessageCB(text);
        }
        else
        {
            // With no display callback registered, the message never reaches the player and only
            // appears in the Unity console as a warning.
            UnityEngine.Debug.LogWarning("unable to display model:showmessage with message '" + text + "'");
        }
    }

    public delegate void logconsolecb(string text, PRIVIVAN.ConsoleLogType logtype);
    public static logconsolecb logDiceCB = null;

    /// <summary>
    /// logtype defaults to general, so callers that pass no category still reach the dice log.
    /// </summary>
    public static void LogDiceroll(string text, PRIVIVAN.ConsoleLogType logtype = PRIVIVAN.ConsoleLogType.general)
    {
        if (logDiceCB != null)
        {
            logDiceCB(text, logtype);
        }
    }


    public delegate bool justdoit();
    public delegate bool justdoitbool(bool doit);
    public static justdoitbool checkPartyDeath = null;

    public delegate void justplaindoit();
    public static justplaindoit needCharacterUpdateCB = null; 
    public static void needCharacterUpdate()
    {
        if (needCharacterUpdateCB != null)
        {
            needCharacterUpdateCB();
        }
    }

    public delegate float floatcb();
    public static floatcb getCurrentTime;
    /// <summary>
    /// There is no null check here, unlike the logging wrappers: getCurrentTime must be assigned
    /// before the first read, or the call throws a NullReferenceException.
    /// </summary>
    public static float currentTime { get { return getCurrentTime(); } }

    public delegate long longcb();
    public static longcb getCurrentTimeL;
    public static long currentTimeL { get { return getCurrentTimeL(); } }

    public delegate DSATime timecb();
    /// <summary>
    /// Builds a new DSATime from the float currentTime on every read, so it needs the same
    /// assignment first.
    /// </summary>
    public static DSATime ctime { get { return new DSATime(currentTime); } }
    public delegate Party partycb();

    /// <summary>
    /// Delegate für aktuelle Party
    /// </summary>
    public static partycb getCurrentParty = null;

    /// <summary>
    /// Reads diff from cp without a null check, so a party must be available; a null cp makes this
    /// access throw.
    /// </summary>
    public static DifficultySetting diff { get { return cp.diff; } }
    /// <summary>
    /// Returns null when no party source is registered, instead of throwing like the time
    /// properties.
    /// </summary>
    public static Party cp { get {
                               if (getCurrentParty != null)
                               {
                                   return getCurrentParty();
                               }
                               return null;
                           } }
}
