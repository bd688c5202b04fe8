/*
 * Lets the user edit and save a profile, and shows calorie statistics built from logged entries.
 * Each time the page appears it reads the goal, all entries, the profile and the streaks from
 * App.Database, then fills the fields and labels. Saving builds a UserProfile from the current
 * fields. The image path field is shared by loading, the photo picker and saving, so a picked
 * photo is stored only when the user saves.
 */
using System;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using Calorie_Counter.Models;
using System.Linq;

namespace Calorie_Counter;

public partial class PersonalPage : ContentPage
{
    /// <summary>
    /// Keeps the image path between picking or loading and saving; if no photo was ever chosen, an
    /// empty path is saved.
    /// </summary>
    string _profileImagePath = "";

    public PersonalPage()
	{
		InitializeComponent();
    }
    protected override void OnAppearing()
    {
        base.OnAppearing();
        LoadPersonalStats();
    }

    async void OnSaveInfoClicked(object sender, EventArgs e)
    {
        // Blank or non-numeric age, height or weight are saved as 0, and an unselected picker is
        // saved as an empty string.
        var profile = new UserProfile
        {
            Name = NameEntry.Text,
            Age = int.TryParse(AgeEntry.Text, out int age) ? age : 0,
            Height = int.TryParse(HeightEntry.Text, out int height) ? height : 0,
            Weight = int.TryParse(WeightEntry.Text, out int weight) ? weight : 0,
            Gender = GenderPicker.SelectedItem?.ToString() ?? "",
            ActivityLevel = ActivityPicker.SelectedItem?.ToString() ?? "",
            ProfileImagePath = _profileImagePath
        };

        await App.Database.SaveUserProfileAsync(profile);
        await DisplayAlert("Saved", "Your information has been saved.", "OK");
    }

    /// <summary>
    /// Runs on every appearance, so each visit overwrites the entry fields with the stored profile.
    /// </summary>
    async void LoadPersonalStats()
    {
        var goal = await App.Database.GetUserGoalAsync();
        var allEntries = await App.Database.GetEntriesAsync();
        var today = DateTime.Today;

        // Load saved info
        var userProfile = await App.Database.GetUserProfileAsync();
        if (userProfile != null)
        {
            NameEntry.Text = userProfile.Name;
            AgeEntry.Text = userProfile.Age.ToString();
            HeightEntry.Text = userProfile.Height.ToString();
            WeightEntry.Text = userProfile.Weight.ToString();
            GenderPicker.SelectedItem = userProfile.Gender;
            ActivityPicker.SelectedItem = userProfile.ActivityLevel;

            // The path is replaced only when the stored one is non-empty, so a picked but unsaved
            // photo survives a reload when the profile has none.
            if (!string.IsNullOrEmpty(userProfile.ProfileImagePath))
            {
                _profileImagePath = userProfile.ProfileImagePath;
                ProfileImage.Source = ImageSource.FromFile(userProfile.ProfileImagePath);
            }
        }

        GoalLabel.Text = goal != null ? $"{goal.TDEE} kcal ({goal.Goal})" : "Not Set";

        // Tracked
        int tracked = allEntries.Where(e => e.Date.Date == today).Sum(e => e.Calories);
        TrackedLabel.Text = $"{tracked} kcal";

        // Weekly
        var weeklyByDay = allEntries
            .Where(e => e.Date >= today.AddDays(-6))
            .GroupBy(e => e.Date.Date)
            .Select(g => g.Sum(x => x.Calories))
            .ToList();
        WeeklyAvgLabel.Text = weeklyByDay.Any() ? $"{Math.Round(weeklyByDay.Average())} kcal" : "-";

        // Monthly
        var monthlyByDay = allEntries
            .Where(e => e.Date.Month == today.Month && e.Date.Year == today.Year)
            .GroupBy(e => e.Date.Date)
            .Select(g => g.Sum(x => x.Calories))
            .ToList();
        MonthlyAvgLabel.Text = monthlyByDay.Any() ? $"{Math.Round(monthlyByDay.Average())} kcal" : "-";

        // Yearly
        var yearlyByDay = allEntries
            .Where(e => e.Date.Year == today.Year)
            .GroupBy(e => e.Date.Date)
            .Select(g => g.Sum(x => x.Calories))
            .ToList();
        YearlyAvgLabel.Text = yearlyByDay.Any() ? $"{Math.Round(yearlyByDay.Average())} kcal" : "-";

        // Weight Change Estimate (only works if there's yearly data and a goal set)
        if (goal != null && yearlyByDay.Any())
        {
            // Dividing the total by the count gives the same average as before, and days counts
            // only logged days. Example: an average of 2300 against a TDEE of 2000 over 100 days
            // gives 300 × 100 / 7700 ≈ 3.9.
            double totalYearlyCalories = yearlyByDay.Sum();
            int days = yearlyByDay.Count;
            double avgDaily = totalYearlyCalories / days;
            double dailySurplus = avgDaily - goal.TDEE;
            double yearlyWeightChange = (dailySurplus * days) / 7700.0; // 7700 kcal = 1 kg
            // The format shows positive values with "+", negative values with "-", and exactly
            // zero as "0".
            WeightChangeLabel.Text = $"{yearlyWeightChange:+0.0;-0.0;0} kg approx.";
        }
        else
        {
            WeightChangeLabel.Text = "-";
        }

        // The goal may be null here; both streaks are computed from it by the database.
        var currentStreak = await App.Database.GetCurrentStreakAsync(goal);
        var bestStreak = await App.Database.GetBestStreakAsync(goal);
        // Uses the singular form only for exactly one day.
        CurrentStreakLabel.Text = currentStreak == 1 ? "1 day" : $"{currentStreak} days";
        BestStreakLabel.Text = bestStreak == 1 ? "1 day" : $"{bestStreak} days";
    }

    async void OnWeightLogClicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("WeightLogPage");
    }

    async void OnProfileImageTapped(object sender, EventArgs e)
    {
        try
        {
            // A null result means the user cancelled; any thrown error is shown in an alert
            // instead.
            var result = await MediaPicker.PickPhotoAsync();
            if (result != null)
            {
                _profileImagePath = result.FullPath;
                ProfileImage.Source = ImageSource.FromFile(_profileImagePath);
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", "Unable to load photo: " + ex.Message, "OK");
        }
    }
}
