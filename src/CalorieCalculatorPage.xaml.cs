using System;
using System.Collections.Generic;
using Calorie_Counter.Models;

namespace Calorie_Counter;

public partial class CalorieCalculatorPage : ContentPage
{
    /// <summary>
    /// Keyed by the Personal page's activity texts, in the order of its list.
    /// </summary>
    static readonly Dictionary<string, double> ActivityFactors = new()
    {
        ["Sedentary (desk job)"] = 1.2,
        ["Lightly active (light exercise)"] = 1.375,
        ["Moderately active (regular exercise)"] = 1.55,
        ["Very active (physical job)"] = 1.725,
        ["Super active (hard physical job or training)"] = 1.9
    };

    public CalorieCalculatorPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        LoadGoal();
    }

    async void LoadGoal()
    {
        var goal = await App.Database.GetUserGoalAsync();
        ResultLabel.Text = goal != null ? $"{goal.TDEE} kcal ({goal.Goal})" : "Not Set";
    }

    async void OnCalculateClicked(object sender, EventArgs e)
    {
        var profile = await App.Database.GetUserProfileAsync();
        // The Personal page saves 0 or an empty text for a field left empty, so those count as
        // missing.
        if (profile == null || profile.Age <= 0 || profile.Height <= 0 || profile.Weight <= 0 ||
            string.IsNullOrEmpty(profile.Gender) ||
            !ActivityFactors.TryGetValue(profile.ActivityLevel ?? "", out double factor))
        {
            await DisplayAlert("Missing Info", "Please fill in your personal info on the Personal page first.", "OK");
            return;
        }

        if (GoalPicker.SelectedItem is not string goalType)
        {
            await DisplayAlert("No Goal", "Please choose a goal type.", "OK");
            return;
        }

        // Mifflin–St Jeor BMR: 10·kg + 6.25·cm − 5·age, then +5 for Male and −161 for Female.
        double bmr = 10 * profile.Weight + 6.25 * profile.Height - 5 * profile.Age +
            (profile.Gender == "Male" ? 5 : -161);

        // Every goal type stores the same maintenance TDEE; the pages that read the goal apply the
        // goal type themselves.
        var goal = new UserGoal { Goal = goalType, TDEE = (int)Math.Round(bmr * factor) };
        await App.Database.SaveUserGoalAsync(goal);
        ResultLabel.Text = $"{goal.TDEE} kcal ({goal.Goal})";
    }
}
