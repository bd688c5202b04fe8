/*
 * Tests the Home tab: adding and correcting calories from the entry field, the goal progress bar
 * and remaining text for each goal type, the streak chip's colour, and the recent-meal chips that
 * add a meal again. Each test checks the rendered text and colours, and some also check the totals
 * against the database.
 */
using Xunit;

namespace Calorie_Counter.Tests;

public class HomeTests : AppTest
{
    [Fact]
    public void Add_AddsTheTypedCalories_AlsoOnEnter_AndIgnoresText()
    {
        AddCalories(500);
        Assert.Contains("500 kcal", Screen);

        Phone.Type("CustomCaloriesEntry", "250");
        Phone.Enter("CustomCaloriesEntry");
        Phone.Type("CustomCaloriesEntry", "abc");
        Phone.Tap("Add");

        Assert.Equal("750 kcal", Text("TotalCaloriesLabel"));
        // Text that is not a number adds nothing and stays in the entry field, so the total
        // remains 500 + 250 = 750.
        Assert.Equal("abc", Get<Entry>("CustomCaloriesEntry").Text);
        Assert.Equal(750, Db(db => db.GetTotalCaloriesTodayAsync()));
    }

    [Fact]
    public void Correct_TakesTheAmountOff_AddsANegativeOne_AndAlertsOnText()
    {
        AddCalories(500);
        Phone.Type("CustomCaloriesEntry", "200");
        Phone.Tap("Correct");
        Assert.Equal("300 kcal", Text("TotalCaloriesLabel"));

        // Correcting by −200 raises the total from 300 back to 500.
        Phone.Type("CustomCaloriesEntry", "-200");
        Phone.Tap("Correct");
        Assert.Equal("500 kcal", Text("TotalCaloriesLabel"));

        Phone.Type("CustomCaloriesEntry", "abc");
        Phone.Tap("Correct");
        Assert.StartsWith("ALERT Invalid Input", Dialogs.Last());
        Assert.Equal(500, Db(db => db.GetTotalCaloriesTodayAsync()));
    }

    // The calculator's goal for the saved profile is 2759 kcal.
    [Theory]
    [InlineData("Weight Loss", 1000, "0.36", "#34C759", "1759 kcal remaining")]
    [InlineData("Weight Loss", 2759, "1.00", "#34C759", "Goal reached!")]
    [InlineData("Weight Loss", 3000, "1.00", "#FF3B30", "241 kcal over goal")]
    [InlineData("Maintain", 2700, "0.98", "#34C759", "On target")]
    [InlineData("Maintain", 2000, "0.72", "#FF3B30", "759 kcal remaining")]
    [InlineData("Weight Gain", 1000, "0.36", "#FF3B30", "1759 kcal to go")]
    [InlineData("Weight Gain", 3000, "1.00", "#34C759", "241 kcal over")]
    public void GoalProgress_FollowsTheGoalType(string goalType, int calories, string progress, string colour, string remaining)
    {
        // With a goal of 2759, 1000 kcal gives a progress of 1000 / 2759 ≈ 0.36 and 1759
        // remaining. At 3000 the bar stops at 1.00 with 241 over. Being over is red for Weight
        // Loss and green for Weight Gain. Maintain shows 2700 as on target but 2000 as red.
        SetGoal(goalType);
        Phone.Tab("Home");
        AddCalories(calories);

        var screen = Screen;
        Assert.Contains("/ 2,759 kcal goal", screen);
        Assert.Contains($"Progress: {progress} {colour}", screen);
        Assert.Contains($"{remaining} {colour}", screen.Split(Environment.NewLine));
    }

    [Fact]
    public void StreakChip_CountsDays_AndTurnsOrangeFromThree()
    {
        AddCalories(500);
        Assert.Contains("1 day streak #8E8E93", Screen);

        // Log writes straight to the database, so switching to Meals and back reloads Home and
        // shows the streak of 3 in orange instead of grey.
        Log(1, 500);
        Log(2, 500);
        Phone.Tab("Meals");
        Phone.Tab("Home");
        Assert.Contains("3 day streak #FF9500", Screen);
    }

    [Fact]
    public void RecentMeals_ShowTheLastThree_AndAChipAddsItsMealAgain()
    {
        Phone.Tab("Meals");
        Phone.Tap("Fruits");
        foreach (var fruit in new[] { "Apple", "Banana", "Orange", "Grapes" })
            TapAfter(fruit, "Add");
        Phone.Tab("Home");
        Assert.Contains("Button: Grapes (100g)  69 kcal\n", Screen.Replace(Environment.NewLine, "\n"));
        Assert.DoesNotContain("Apple", Screen);

        // This adds Banana again, so the total becomes 95 + 105 + 62 + 69 + 105 = 436, and Banana
        // moves to the front of the three newest chips.
        Phone.Tap("Banana  105 kcal");

        Assert.Equal("436 kcal", Text("TotalCaloriesLabel"));
        var chips = Screen.Split(Environment.NewLine).Where(l => l.Contains(" kcal") && l.Contains("Button")).ToList();
        Assert.Equal(new[] { "Banana", "Grapes", "Orange" }, chips.Select(c => c.Split("Button: ")[1].Split(' ')[0]));
    }
}
