/*
 * Displays the user's weight history and logs new weights. Each time the page appears, it reads
 * the saved weight entries and the user goal from the app database. It then draws a chart, builds
 * a list showing the change at each entry coloured by goal direction, and fills the current, start
 * and change summary labels. Logging parses the typed weight, saves a new entry stamped with the
 * current time, clears the box and reloads the page the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Calorie_Counter.Models;
using System.Globalization;

namespace Calorie_Counter
{
    public partial class WeightLogPage : ContentPage
    {
        public WeightLogPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Loading here rather than in the constructor rebuilds the page every time it is
            // shown.
            LoadEntries();
        }

        /// <summary>
        /// The code treats the entry list as newest first: index 0 is read as current and the last
        /// index as start. Take(30) therefore keeps the first 30 in list order before the chart
        /// reorders them oldest first.
        /// </summary>
        private async void LoadEntries()
        {
            var db = App.Database;
            var entries = await db.GetWeightEntriesAsync();
            var goal = await db.GetUserGoalAsync();
            // A missing goal falls back to "Maintain". Only goal text containing "Gain" reverses
            // the direction, so Maintain and any other goal count a loss as progress.
            string goalType = goal?.Goal ?? "Maintain";

            // Build chart data (last 30 entries, oldest first)
            var recentForChart = entries
                .Take(30)
                .OrderBy(e => e.Date)
                .Select(e => (e.Date, e.Weight))
                .ToList();

            if (recentForChart.Count >= 2)
            {
                bool isDark = Application.Current?.RequestedTheme == AppTheme.Dark;
                WeightChartView.Drawable = new WeightChartDrawable(recentForChart, isDark);
                WeightChartView.Invalidate();
                ChartCard.IsVisible = true;
            }
            else
            {
                ChartCard.IsVisible = false;
            }

            // Calculate diff per entry (newer vs next older = index below)
            var displayEntries = new List<WeightDisplayEntry>();
            for (int i = 0; i < entries.Count; i++)
            {
                var entry = entries[i];
                // Each entry is compared with the next index, its next older entry. For example,
                // 80.0 followed by 80.6 gives -0.6. The oldest entry has no older neighbour, so
                // its diff is null and its text stays blank and gray.
                double? diff = i < entries.Count - 1
                    ? entry.Weight - entries[i + 1].Weight
                    : null;

                // The conditional binds looser than &&, so a null diff under a Gain goal falls to
                // the else branch and yields false. A zero change counts as aligned for either
                // direction.
                bool isGoalAligned = diff.HasValue && goalType.Contains("Gain")
                    ? diff.Value >= 0
                    : diff.HasValue && diff.Value <= 0;

                string diffText = "";
                Color diffColor = Color.FromArgb("#8E8E93");

                if (diff.HasValue)
                {
                    // Negative values already carry their minus sign, so "+" is added only to zero
                    // or positive values; no change shows "+0.0".
                    diffText = diff.Value >= 0 ? $"+{diff.Value:0.0}" : $"{diff.Value:0.0}";
                    diffColor = isGoalAligned
                        ? Color.FromArgb("#34C759")   // green — progress
                        : Color.FromArgb("#FF3B30");   // red — regression
                }

                displayEntries.Add(new WeightDisplayEntry
                {
                    Date = entry.Date,
                    Weight = entry.Weight,
                    DiffText = diffText,
                    DiffColor = diffColor
                });
            }

            WeightListView.ItemsSource = displayEntries;

            // Summary: latest entry = current, oldest entry = start
            if (entries.Count >= 1)
            {
                var current = entries[0];                // newest (desc)
                // With a single entry, current and start are the same entry, so the change is +0.0
                // and stays gray below.
                var start = entries[^1];                 // oldest
                double totalChange = current.Weight - start.Weight;

                CurrentWeightLabel.Text = $"{current.Weight:0.0} kg";
                StartWeightLabel.Text = $"{start.Weight:0.0} kg";

                ChangeLabel.Text = totalChange >= 0
                    ? $"+{totalChange:0.0} kg"
                    : $"{totalChange:0.0} kg";

                bool totalGoalAligned = goalType.Contains("Gain")
                    ? totalChange >= 0
                    : totalChange <= 0;

                ChangeLabel.TextColor = entries.Count < 2
                    ? Color.FromArgb("#8E8E93")
                    : (totalGoalAligned
                        ? Color.FromArgb("#34C759")
                        : Color.FromArgb("#FF3B30"));
            }
            else
            {
                StartWeightLabel.Text = "-";
                CurrentWeightLabel.Text = "-";
                ChangeLabel.Text = "-";
                ChangeLabel.TextColor = Color.FromArgb("#8E8E93");
            }
        }

        private async void OnLogWeightClicked(object sender, EventArgs e)
        {
            // Swapping commas for dots lets "72,5" parse as 72.5 under the invariant culture.
            string text = (WeightEntry.Text ?? "").Trim().Replace(',', '.');
            // Zero and negative weights are rejected along with unparsable text.
            if (!double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out double weight) || weight <= 0)
            {
                await DisplayAlert("Invalid Input", "Please enter a valid weight.", "OK");
                return;
            }

            var db = App.Database;
            var entry = new WeightEntry
            {
                Weight = weight,
                Date = DateTime.Now
            };

            await db.SaveWeightEntryAsync(entry);

            // Clear entry
            WeightEntry.Text = string.Empty;
            WeightEntry.Unfocus();

            // Reloading after the save shows the new entry at the top with its diff against the
            // previous one.
            LoadEntries();
        }
    }
}
