using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Calorie_Counter.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Calorie_Counter
{
    public partial class MainPage : ContentPage
    {
        private int totalCalories = 0;
        private int targetCalories = 2000;
        private List<Meal> allMeals = new List<Meal>();

        public MainPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The database is set up and seeded every time the page appears, before today's total is
        /// read, so the load always works against a ready store. When App.Database is null, nothing
        /// is loaded.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (App.Database != null)
            {
                await App.Database.InitializeAsync();
                await App.Database.SeedDefaultMealsAsync();
                await LoadTodayCalories();
            }
        }

        private async void OnAddCaloriesClicked(object sender, EventArgs e)
        {
            // Text that is not a whole number, such as an empty field, is ignored silently. The
            // entry is kept as typed in that case.
            if (int.TryParse(CustomCaloriesEntry?.Text, out int amount))
            {
                await AddCaloriesAsync(amount);
                CustomCaloriesEntry.Text = string.Empty;
                DismissKeyboard();
            }
        }

        private async Task AddCaloriesAsync(int amount)
        {
            // Entries are stamped with the date only, so today's total groups them by calendar
            // day.
            var entry = new CalorieEntry { Calories = amount, Date = DateTime.Today };
            if (App.Database != null)
            {
                await App.Database.SaveEntryAsync(entry);
            }
            await LoadTodayCalories();
        }

        private async Task LoadTodayCalories()
        {
            if (App.Database != null)
            {
                totalCalories = await App.Database.GetTotalCaloriesTodayAsync();

                var goal = await App.Database.GetUserGoalAsync();
                // A missing goal row gives a target of 0, which switches the view into the no-goal
                // branch below. This also keeps the progress division away from a zero divisor.
                targetCalories = goal?.TDEE ?? 0;
                var goalType = goal?.Goal ?? "";

                var dark = Application.Current?.RequestedTheme == AppTheme.Dark;
                bool hasGoal = targetCalories > 0;

                var greenColor = dark ? Color.FromArgb("#30D158") : Color.FromArgb("#34C759");
                var redColor = dark ? Color.FromArgb("#FF453A") : Color.FromArgb("#FF3B30");
                var blueColor = dark ? Color.FromArgb("#0A84FF") : Color.FromArgb("#007AFF");
                var grayColor = Color.FromArgb("#8E8E93");
                var neutralColor = dark ? Colors.White : Colors.Black;

                TotalCaloriesLabel.Text = $"{totalCalories} kcal";

                if (hasGoal)
                {
                    GoalLabel.Text = $"/ {targetCalories:N0} kcal goal";

                    // A total above the goal would give a ratio over 1, so it is capped; the bar
                    // shows full, and being over is carried by the red colour and the remaining
                    // text instead. Example: 2500 of 2000 gives 1.25, shown as 1.0.
                    double rawProgress = (double)totalCalories / targetCalories;
                    double progress = Math.Min(rawProgress, 1.0);
                    CalorieProgressBar.Progress = progress;

                    bool onTrack;
                    if (goalType == "Maintain")
                    {
                        // Maintain counts as on track within 100 kcal either side of the goal, so
                        // 1900 to 2100 against 2000 is green. The Maintain branch of the remaining
                        // text repeats this same band and must be kept in step with it.
                        onTrack = Math.Abs(totalCalories - targetCalories) <= 100;
                    }
                    else if (goalType.Contains("Loss"))
                    {
                        onTrack = totalCalories <= targetCalories;
                    }
                    else if (goalType.Contains("Gain"))
                    {
                        onTrack = totalCalories >= targetCalories;
                    }
                    else
                    {
                        // A goal type that is neither Maintain nor contains Loss or Gain is always
                        // shown as on track.
                        onTrack = true;
                    }

                    var calColor = onTrack ? greenColor : redColor;
                    TotalCaloriesLabel.TextColor = calColor;
                    CalorieProgressBar.ProgressColor = calColor;

                    int remaining = targetCalories - totalCalories;
                    if (goalType.Contains("Gain"))
                    {
                        RemainingLabel.Text = remaining > 0 ? $"{remaining} kcal to go" :
                            remaining == 0 ? "Goal reached!" :
                            $"{Math.Abs(remaining)} kcal over";
                    }
                    else if (goalType == "Maintain")
                    {
                        RemainingLabel.Text = Math.Abs(totalCalories - targetCalories) <= 100 ? "On target" :
                            remaining > 0 ? $"{remaining} kcal remaining" :
                            $"{Math.Abs(remaining)} kcal over goal";
                    }
                    else
                    {
                        RemainingLabel.Text = remaining > 0 ? $"{remaining} kcal remaining" :
                            remaining == 0 ? "Goal reached!" :
                            $"{Math.Abs(remaining)} kcal over goal";
                    }
                    RemainingLabel.TextColor = calColor;
                    RemainingLabel.IsVisible = true;
                }
                else
                {
                    GoalLabel.Text = "No goal set";
                    TotalCaloriesLabel.TextColor = neutralColor;
                    CalorieProgressBar.Progress = 0;
                    CalorieProgressBar.ProgressColor = blueColor;
                    RemainingLabel.IsVisible = false;
                }

                // The streak is fetched even when there is no goal; a null goal is passed through
                // as it is. From 3 days up, the chip is drawn in orange.
                var streak = await App.Database.GetCurrentStreakAsync(goal);
                StreakLabel.Text = streak == 1 ? "1 day streak" : $"{streak} day streak";
                bool hasStreak = streak >= 3;
                StreakLabel.TextColor = hasStreak ? Color.FromArgb("#FF9500") : grayColor;
                StreakChip.BackgroundColor = hasStreak ?
                    (dark ? Color.FromArgb("#2D1F00") : Color.FromArgb("#FFF3E0")) :
                    (dark ? Color.FromArgb("#3A3A3C") : Color.FromArgb("#E5E5EA"));

                await LoadRecentMealsAsync();
            }
        }

        private async Task LoadRecentMealsAsync()
        {
            var recentMeals = await App.Database.GetRecentMealLogsAsync(3);
            // The chips are cleared before each load so repeated refreshes do not pile up
            // duplicate buttons.
            RecentMealsStack.Children.Clear();

            // With no logged meals, the whole Recent section is hidden rather than left as an
            // empty strip.
            if (recentMeals.Count == 0)
            {
                RecentMealsSection.IsVisible = false;
                return;
            }

            RecentMealsSection.IsVisible = true;
            var dark = Application.Current?.RequestedTheme == AppTheme.Dark;
            var chipBg = dark ? Color.FromArgb("#2C2C2E") : Color.FromArgb("#F2F2F7");
            var chipTextColor = dark ? Color.FromArgb("#0A84FF") : Color.FromArgb("#007AFF");

            foreach (var meal in recentMeals)
            {
                var chip = new Border
                {
                    BackgroundColor = chipBg,
                    Stroke = Colors.Transparent,
                    StrokeThickness = 0,
                    Padding = new Thickness(14, 0),
                    HeightRequest = 40,
                    StrokeShape = new RoundRectangle { CornerRadius = 20 }
                };

                var button = new Button
                {
                    Text = $"{meal.MealName}  {meal.Calories} kcal",
                    BackgroundColor = Colors.Transparent,
                    TextColor = chipTextColor,
                    FontSize = 13,
                    Padding = 0,
                    CommandParameter = meal
                };
                button.Clicked += OnRecentMealChipClicked;
                chip.Content = button;

                RecentMealsStack.Children.Add(chip);
            }
        }

        private async void OnRecentMealChipClicked(object sender, EventArgs e)
        {
            // Only a MealLog stored as CommandParameter is re-added, so chips built from any other
            // type do nothing.
            if (sender is Button btn && btn.CommandParameter is MealLog meal)
            {
                // Re-adding a recent meal both adds its calories and logs a fresh meal with the
                // current time, which moves it to the front of the recent list; the chips are then
                // rebuilt.
                await AddCaloriesAsync(meal.Calories);
                await App.Database.SaveMealLogAsync(new MealLog
                {
                    MealName = meal.MealName,
                    Calories = meal.Calories,
                    Date = DateTime.Now
                });
                await LoadRecentMealsAsync();
            }
        }

        /// <summary>
        /// This is the public hook for other pages to refresh the totals after goal or entry
        /// changes.
        /// </summary>
        public async Task RefreshTodayCaloriesAsync()
        {
            await LoadTodayCalories();
        }

        private void OnCustomCaloriesCompleted(object sender, EventArgs e)
        {
            OnAddCaloriesClicked(sender, e);
        }

        private async void OnCorrectCaloriesClicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(CustomCaloriesEntry.Text))
                return;

            string input = CustomCaloriesEntry.Text.Trim();
            // A correction is stored as an ordinary entry with the sign flipped: "250" becomes
            // -250 and subtracts from today's total, while "-250" becomes 250 and adds. The
            // flipped text is written back to the entry so it stays visible if parsing fails.
            if (!input.StartsWith("-"))
            {
                input = "-" + input;
            }
            else
            {
                input = input.TrimStart('-');
            }
            CustomCaloriesEntry.Text = input;

            if (int.TryParse(input, out int amount))
            {
                await AddCaloriesAsync(amount);
                CustomCaloriesEntry.Text = string.Empty;
                DismissKeyboard();
            }
            else
            {
                await DisplayAlert("Invalid Input", "Please enter a valid number.", "OK");
            }
        }

        private void DismissKeyboard()
        {
#if ANDROID
            var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
            var imm = activity?.GetSystemService(Android.Content.Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager;
            var windowToken = activity?.CurrentFocus?.WindowToken;
            // Without a focused view there is no window token, and the keyboard is left as it is.
            if (windowToken != null)
            {
                imm?.HideSoftInputFromWindow(windowToken, Android.Views.InputMethods.HideSoftInputFlags.None);
            }
#endif
        }
    }
}
