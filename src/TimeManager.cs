using System;
using SaveGame;
using UnityEngine;

/// <summary>
/// Иммитация обычных часов, которые не идут в обратную сторону.
/// Со временем эти часы догонят официальные nist time server-ы
/// </summary>
internal class TimeManager : ISaveable {
    public static TimeManager Instance { get { return instance; } }
    private static TimeManager instance = new TimeManager();

    private bool isLoaded = false;
    private DateTime localDate;

    /// <summary>
    /// Дата на этом устройстве.
    /// Зависит от настроек часового пояса устройства и локались. 
    /// Учитывает их перемену, но не учитывает смену таймзоны без смены часового пояса.
    /// Пример: устройство перепрошили и выбрали не тот регион
    /// В этой дате вместо часов и минут могут быть нули
    /// </summary>
    public DateTime LocalDate {
        get {
            if (!isLoaded) {
                throw new InvalidOperationException("TimeManager is not loaded");
            }
            
            UpdateLocalDate();
            return localDate;
        }
    }

    private DateTime CalculatedLocalDate {
        get { return UpdateLocalDate(); }
    }
    
    /// <summary>
    /// TimeManager is a clock that never runs backwards.
    /// </summary>
    public TimeManager() {
    }

    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer) {
        saverServer.SaveItem("TimeManager.LocalDate", localDate);
    }

    void ISaveable.CleanupBeforeOnLoad() {
    }
    
    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer) {
        // When there is no saved date, the MinValue default is replaced by the current calculated
        // time.
        if (!loaderServer.LoadItem("TimeManager.LocalDate", out localDate, DateTime.MinValue)) {
            localDate = UpdateLocalDate();
        }
        isLoaded = true;
    }
    
    private DateTime UpdateLocalDate() {
        // The candidate time is the NTP time shifted by the timezone offset. The stored value only
        // ever moves forward, so a drop in calculated time is ignored.
        var calculatedTime = ConfigAndDateLoader.Instance.NTPBasedDate + TimeUtils.TimezoneOffset;
        if (calculatedTime > localDate) {
            localDate = calculatedTime;
        }
        
        // This returns the monotonic stored time, so CalculatedLocalDate and GetTimeRemainingUntil
        // never observe time going backwards either.
        return localDate;
    }
    
    public TimeSpan GetTimeRemainingUntil(DateTime futureLocalDate) {
        DateTime current = UpdateLocalDate();
        var timeRemaining = futureLocalDate - current;
        // Past dates clamp to zero rather than returning a negative span.
        if (timeRemaining.Ticks < 0) {
            timeRemaining = TimeSpan.Zero;
        }
        
        return timeRemaining;
    }

}
