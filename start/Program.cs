// The start example: the stand-in host's part only. It starts the weekly-events server stand-in
// where the "hosts" setting points, loads the game's start object (Game) on the host, runs its
// frames (moving the NTP-based date nine hours on), and quits, which writes the save.
using System;
using System.Linq;
using UnityEngine;

internal static class Program
{
    private static void Main()
    {
        var server = new Uri(HostSettings.Get("hosts.weekly-events.example", null));
        WeeklyEvents.WeeklyEventsServer.Start(server.Port);

        new GameObject("Game").AddComponent<Game>();
        Host.RunFor(2f);
        LogFigures();

        Ntp.NtpClock.Advance(TimeSpan.FromHours(9));
        Host.RunFor(2f);
        LogFigures();

        Host.Quit();
        WeeklyEvents.WeeklyEventsServer.Stop();
    }

    private static void LogFigures()
    {
        var boxes = TimeBoxes.Instance;
        var discount = DiscountsManager.Instance.CurrentDiscount;
        Debug.Log(string.Format("Start: {0} | balances {1} | time boxes available {2}, day {3} {4} | discount {5}",
            ConfigAndDateLoader.Instance.NTPBasedDate,
            string.Join(", ", MoneyManager.AllCurrencies.Select(c => c + " " + MoneyManager.Instance.CurrencyAmount(c))),
            boxes.IsFeatureAvailable, boxes.ActiveDayID, boxes.ActiveDayState,
            discount == null ? "none" : discount.Element + " " + DiscountsManager.Instance.DiscountPercentText + " until " + discount.ExpectedEnd));
    }
}
