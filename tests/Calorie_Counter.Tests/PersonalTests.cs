/*
 * Drives the app by taps, typed entries and tab switches, then checks the screen text and stored
 * records for the profile, its statistics, the photo and the weight log. Leaving a tab and
 * returning before asserting means each check reads what a later visit shows.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Calorie_Counter.Tests;

public class PersonalTests : AppTest
{
    [Fact]
    public void SaveInfo_KeepsTheFields_ForTheNextVisit()
    {
        SaveProfile("Female");
        Phone.Tab("Home");
        Phone.Tab("Personal");

        // The text before the first colon, minus its first six characters, is the dialog title:
        // "ALERT Saved: …" gives "Saved".
        Assert.Equal("Saved", Dialogs.Last().Split(':')[0][6..]);
        Assert.Equal(new[] { "Sam", "30", "180", "80" },
            new[] { "NameEntry", "AgeEntry", "HeightEntry", "WeightEntry" }.Select(n => Get<Entry>(n).Text));
        Assert.Contains("[4] Picker: Female", Screen);
        Assert.Equal("Female", Db(db => db.GetUserProfileAsync()).Gender);
    }

    [Fact]
    public void Statistics_ShowTheGoal_Averages_WeightChange_AndStreaks()
    {
        SetGoal("Weight Loss");
        Log(0, 2000);
        Log(1, 3000);
        Log(2, 2500);
        Log(3, 2500);
        Phone.Tab("Home");
        Phone.Tab("Personal");

        Assert.Equal("2759 kcal (Weight Loss)", Text("GoalLabel"));
        Assert.Equal("2000 kcal", Text("TrackedLabel"));
        Assert.Equal("2500 kcal", Text("WeeklyAvgLabel"));
        var days = new[] { (0, 2000), (1, 3000), (2, 2500), (3, 2500) };
        // The test computes these averages itself because the four days can span a month or year
        // boundary: on the 1st, only today's 2000 counts toward the month.
        string average(Func<DateTime, bool> within) =>
            $"{Math.Round(days.Where(d => within(DateTime.Today.AddDays(-d.Item1))).Average(d => d.Item2))} kcal";
        Assert.Equal(average(d => d.Month == DateTime.Today.Month), Text("MonthlyAvgLabel"));
        Assert.Equal(average(d => d.Year == DateTime.Today.Year), Text("YearlyAvgLabel"));
        Assert.Equal("-0.1 kg approx.", Text("WeightChangeLabel"));
        // The streak values fit consecutive days at or under the 2759 goal: today's 2000 makes the
        // current streak 1, yesterday's 3000 breaks it, and the two 2500 days before give a best
        // of 2.
        Assert.Equal("1 day", Text("CurrentStreakLabel"));
        Assert.Equal("2 days", Text("BestStreakLabel"));
    }

    [Fact]
    public void ProfilePhoto_IsPicked_Saved_AndShownAgain_AndACancelKeepsIt()
    {
        Phone.Tab("Personal");
        Answer("/tmp/me.jpg");
        Phone.Tap("ProfileImage");
        Phone.Tap("Save Info");
        // An empty answer acts as a cancelled pick, and the assertions expect the saved path to
        // survive it.
        Answer("");
        Phone.Tap("ProfileImage");
        Phone.Tab("Home");
        Phone.Tab("Personal");

        Assert.Contains("[1] Image: /tmp/me.jpg", Screen);
        Assert.Equal("/tmp/me.jpg", Db(db => db.GetUserProfileAsync()).ProfileImagePath);
    }
}

public class WeightLogTests : AppTest
{
    void LogWeight(string text)
    {
        Phone.Type("WeightEntry", text);
        Phone.Tap("Log Weight");
    }

    [Fact]
    public void LogWeight_TakesACommaDecimal_AndRejectsZeroNegativeOrText()
    {
        Phone.Tab("Personal");
        Phone.Tap("Weight Log");
        LogWeight("72,5");
        // Each rejected value should raise its own Invalid Input alert and store nothing, hence
        // the count of 3 below.
        foreach (var text in new[] { "0", "-3", "abc" })
            LogWeight(text);

        Assert.Equal(72.5, Assert.Single(Db(db => db.GetWeightEntriesAsync())).Weight);
        Assert.Contains("72.5 kg #000000", Screen);
        Assert.Equal(3, Dialogs.Count(d => d.StartsWith("ALERT Invalid Input")));
    }

    [Fact]
    public void WeightList_ShowsChangesByGoal_TheSummary_AndTheTrend()
    {
        SetGoal("Weight Gain");
        Phone.Tab("Personal");
        Phone.Tap("Weight Log");
        LogWeight("70");
        Assert.DoesNotContain("GraphicsView", Screen);
        LogWeight("71.5");
        LogWeight("71");

        var lines = Screen.Split(Environment.NewLine);
        Assert.Contains("GraphicsView: WeightChartDrawable drawn", lines);
        Assert.Equal(new[] { "71.0 kg #000000", "71.5 kg #000000", "70.0 kg #000000" }, lines.Where(l => l.EndsWith("kg #000000")).Skip(2));
        // Newest first with a gain goal: 71.5 to 71 is -0.5 in #FF3B30, and 70 to 71.5 is +1.5 in
        // #34C759.
        Assert.Equal(new[] { "-0.5 #FF3B30", "+1.5 #34C759" }, lines.Where(l => Regex.IsMatch(l, @"^[+-][\d.]+ #")));
        Assert.Equal(("70.0 kg", "71.0 kg"), (Text("StartWeightLabel"), Text("CurrentWeightLabel")));
        Assert.Contains("+1.0 kg #34C759", lines);
    }
}
