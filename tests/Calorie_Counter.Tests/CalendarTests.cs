/*
 * Sets a Weight Loss goal of 2759 kcal, writes entries straight to the database, then opens the
 * Calendar tab. It checks each day total's colour, the seven-day chart labels and the weekly and
 * monthly averages on the rendered screen. The two entries from yesterday add up to one 2200
 * total, which is under the goal and so green, while 3000 is over and red.
 */
using Xunit;

namespace Calorie_Counter.Tests;

public class CalendarTests : AppTest
{
    [Fact]
    public void Calendar_ShowsDailyTotalsByGoal_TheWeekChart_AndAverages()
    {
        SetGoal("Weight Loss");
        Log(0, 2000);
        Log(1, 1800);
        Log(1, 400);
        Log(2, 3000);
        Log(40, 100);
        Phone.Tab("Calendar");

        var lines = Screen.Split(Environment.NewLine);
        Assert.Contains("2000 kcal #008000", lines);
        Assert.Contains("2200 kcal #008000", lines);
        Assert.Contains("3000 kcal #FF0000", lines);
        Assert.Equal(4, lines.Count(l => l.EndsWith("kcal #008000") || l.EndsWith("kcal #FF0000")));
        var chart = lines.SkipWhile(l => !l.StartsWith("Last 7 Days")).Skip(1).TakeWhile(l => !l.Contains(", ")).ToList();
        var days = Enumerable.Range(1, 6).Reverse().Select(d => DateTime.Today.AddDays(-d).ToString("ddd") + " #8E8E93");
        Assert.Equal(days.Append("Today #007AFF"), chart.Where(l => !char.IsDigit(l[0])));
        Assert.Equal("2000 #8E8E93", chart[^2]);
        Assert.Equal("2400 kcal", Text("WeeklyAverageLabel"));
        // The weekly average is (2000 + 2200 + 3000) / 3 = 2400. The monthly average keeps only
        // days in the current month, so on the 2nd it is (2000 + 2200) / 2 = 2100.
        var thisMonth = new[] { (0, 2000), (1, 2200), (2, 3000) }
            .Where(d => DateTime.Today.AddDays(-d.Item1).Month == DateTime.Today.Month).Select(d => d.Item2);
        Assert.Equal($"{Math.Round(thisMonth.Average())} kcal", Text("MonthlyAverageLabel"));
    }
}
