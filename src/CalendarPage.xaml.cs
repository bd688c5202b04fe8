/*
 * Shows a history of daily calorie totals, a seven-day bar chart and weekly and monthly averages,
 * rebuilt each time the page appears. LoadData reads all entries and the user goal from
 * App.Database and sums the entries for each calendar day. It colors each day against the goal,
 * then feeds the list, the chart and both average labels. BuildChart clears and rebuilds the chart
 * grid, and both color methods apply one shared in-range rule.
 */
using Calorie_Counter.Models;

namespace Calorie_Counter;

public partial class CalendarPage : ContentPage
{
    public CalendarPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        LoadData();
    }

    /// <summary>
    /// Runs as async void from OnAppearing, so the page does not wait for it and the views update
    /// only after both database reads finish.
    /// </summary>
    async void LoadData()
    {
        var entries = await App.Database.GetEntriesAsync();
        var goal = await App.Database.GetUserGoalAsync();

        // With no stored goal the target becomes 0, which makes both color methods return gray,
        // and the goal type defaults to "Maintain".
        int target = goal?.TDEE ?? 0;
        string goalType = goal?.Goal ?? "Maintain";

        // Grouping on Date.Date merges every entry from one day into a single CalorieEntry with
        // summed calories, newest day first; entries of 500 and 700 on the same day become one
        // 1200 entry.
        var grouped = entries
            .GroupBy(e => e.Date.Date)
            .Select(g => new CalorieEntry
            {
                Date = g.Key,
                Calories = g.Sum(e => e.Calories)
            })
            .OrderByDescending(e => e.Date)
            .ToList();

        foreach (var day in grouped)
        {
            day.DisplayColor = GetDisplayColor(day.Calories, target, goalType);
        }

        CalendarView.ItemsSource = grouped;

        // Yields exactly seven slots, from six days ago through today, and a day with no entries
        // gets 0, so the chart keeps seven columns. Grouped keys are midnight dates, which is why
        // they can match DateTime.Today offsets.
        var last7Days = Enumerable.Range(0, 7)
            .Select(i => DateTime.Today.AddDays(-6 + i))
            .Select(d => (
                Date: d,
                Calories: grouped.FirstOrDefault(g => g.Date == d)?.Calories ?? 0
            )).ToList();

        BuildChart(last7Days, target, goalType);

        // The average divides only by days that have entries, not by seven, so days of 1200 and
        // 1800 average 1500.
        var weeklyEntries = grouped
            .Where(e => e.Date >= DateTime.Today.AddDays(-6))
            .ToList();

        double weeklyAvg = weeklyEntries.Any()
            ? weeklyEntries.Average(e => e.Calories)
            : 0;

        WeeklyAverageLabel.Text = weeklyEntries.Any()
            ? $"{Math.Round(weeklyAvg)} kcal"
            : "-";

        // Keeps days whose month and year match today's, so the average covers the current
        // calendar month.
        var monthlyEntries = grouped
            .Where(e =>
                e.Date.Month == DateTime.Today.Month &&
                e.Date.Year == DateTime.Today.Year)
            .ToList();

        double monthlyAvg = monthlyEntries.Any()
            ? monthlyEntries.Average(e => e.Calories)
            : 0;

        MonthlyAverageLabel.Text = monthlyEntries.Any()
            ? $"{Math.Round(monthlyAvg)} kcal"
            : "-";
    }

    void BuildChart(List<(DateTime Date, int Calories)> data, int target, string goalType)
    {
        ChartGrid.Children.Clear();

        bool isDark = Application.Current?.RequestedTheme == AppTheme.Dark;

        Color textColor = Color.FromArgb("#8E8E93");
        Color emptyBarColor = isDark ? Color.FromArgb("#3A3A3C") : Color.FromArgb("#E5E5EA");

        // The scale top is the larger of the highest day and the target. The 2000 fallback avoids
        // dividing by zero when all seven days are empty and there is no target. With a maximum of
        // 2500, a 1250 day draws at 62.
        int maxValue = data.Max(d => d.Calories);
        if (target > maxValue) maxValue = target;
        if (maxValue == 0) maxValue = 2000;

        const double barMaxHeight = 124;

        for (int i = 0; i < data.Count; i++)
        {
            var item = data[i];
            DateTime date = item.Date;
            int calories = item.Calories;

            bool isToday = date.Date == DateTime.Today;
            bool hasCalories = calories > 0;

            // The minimum of 6 keeps small nonzero totals visible as bars.
            double height = hasCalories
                ? Math.Max((double)calories / maxValue * barMaxHeight, 6)
                : 0;

            Color barColor = hasCalories
                ? GetBarColor(calories, target, goalType)
                : Colors.Transparent;

            // Each column stacks a calorie count, a stretching bar area and a day label.
            var column = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                RowDefinitions =
                {
                    new RowDefinition { Height = 16 },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = 20 }
                }
            };

            // Calories label
            var caloriesLabel = new Label
            {
                Text = hasCalories ? calories.ToString() : "",
                FontSize = 9,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = textColor
            };

            Grid.SetRow(caloriesLabel, 0);
            column.Children.Add(caloriesLabel);

            // Bar area
            var barArea = new Grid
            {
                Margin = new Thickness(5, 2)
            };

            // A full-height track sits behind the bar. The colored bar is anchored to the bottom,
            // so it grows upward.
            barArea.Children.Add(new BoxView
            {
                Color = emptyBarColor,
                VerticalOptions = LayoutOptions.Fill,
                CornerRadius = 4
            });

            if (hasCalories)
            {
                barArea.Children.Add(new BoxView
                {
                    Color = barColor,
                    HeightRequest = height,
                    VerticalOptions = LayoutOptions.End,
                    CornerRadius = 4
                });
            }

            Grid.SetRow(barArea, 1);
            column.Children.Add(barArea);

            // Day label
            var dayLabel = new Label
            {
                Text = isToday ? "Today" : date.ToString("ddd"),
                FontSize = 10,
                FontAttributes = isToday ? FontAttributes.Bold : FontAttributes.None,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = isToday
                    ? (isDark ? Color.FromArgb("#0A84FF") : Color.FromArgb("#007AFF"))
                    : textColor
            };

            Grid.SetRow(dayLabel, 2);
            column.Children.Add(dayLabel);

            // The column index follows the list order, so the oldest day sits leftmost and today
            // rightmost.
            Grid.SetColumn(column, i);
            ChartGrid.Children.Add(column);
        }
    }

    static Color GetBarColor(int calories, int target, string goalType)
    {
        if (target <= 0)
            return Color.FromArgb("#8E8E93");

        // For Maintain, a day is in range within 100 kcal of the target either way, so 2100 passes
        // against 2000 and 2101 fails. A goal containing "Loss" passes at or under the target, and
        // any other goal passes at or over it.
        bool isInRange = goalType switch
        {
            "Maintain" => Math.Abs(calories - target) <= 100,
            var g when g.Contains("Loss") => calories <= target,
            _ => calories >= target
        };

        return isInRange
            ? Color.FromArgb("#34C759")
            : Color.FromArgb("#FF3B30");
    }

    /// <summary>
    /// Applies the same rule as GetBarColor but returns named colors for the list items.
    /// </summary>
    static Color GetDisplayColor(int calories, int target, string goalType)
    {
        if (target <= 0)
            return Colors.Gray;

        bool isInRange = goalType switch
        {
            "Maintain" => Math.Abs(calories - target) <= 100,
            var g when g.Contains("Loss") => calories <= target,
            _ => calories >= target
        };

        return isInRange ? Colors.Green : Colors.Red;
    }
}
