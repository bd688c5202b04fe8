/*
 * Checks the first screen of a fresh app and the calorie calculator: goal figures from a saved
 * profile, the alerts when the profile or goal type is missing, and that nothing is stored in
 * those cases.
 */
using Xunit;

namespace Calorie_Counter.Tests;

public class StartTests : AppTest
{
    [Fact]
    public void Start_ShowsHome_AndMealsListsTheSeededCategories()
    {
        Assert.Contains("0 kcal", Screen);
        Assert.Contains("No goal set", Screen);

        Phone.Tab("Meals");
        var screen = Screen;
        Assert.Contains("== Predefined Meals ==", screen);
        // Seeded categories must appear in alphabetical order.
        Assert.True(screen.IndexOf("Fastfood") < screen.IndexOf("Fruits") &&
                    screen.IndexOf("Fruits") < screen.IndexOf("Menus") &&
                    screen.IndexOf("Menus") < screen.IndexOf("Vegetables"));
    }
}

public class CalculatorTests : AppTest
{
    [Theory]
    [InlineData("Male", "Moderately active (regular exercise)", "Weight Loss", 2759)]
    [InlineData("Female", "Sedentary (desk job)", "Maintain", 1937)]
    public void Calculate_SavesAndShowsTheGoal_FromTheSavedProfile(string gender, string activity, string goalType, int tdee)
    {
        SetGoal(goalType, gender, activity);

        Assert.Contains($"{tdee} kcal ({goalType})", Screen);
        var goal = Db(db => db.GetUserGoalAsync());
        Assert.Equal((goalType, tdee), (goal.Goal, goal.TDEE));
    }

    [Fact]
    public void Calculate_WithoutAProfileOrAGoalType_Alerts_AndSavesNothing()
    {
        // No profile has been saved yet, so the first alert is Missing Info even with a goal type
        // picked.
        Phone.Tab("Calculator");
        Phone.Pick("GoalPicker", "Maintain");
        Phone.Tap("Calculate");
        Assert.StartsWith("ALERT Missing Info", Assert.Single(Dialogs));

        SaveProfile();
        Phone.Tab("Calculator");
        // Picking null clears the goal type, so with a profile now saved the alert changes to No
        // Goal.
        Phone.Pick("GoalPicker", null);
        Phone.Tap("Calculate");
        Assert.StartsWith("ALERT No Goal", Dialogs.Last());

        Assert.Null(Db(db => db.GetUserGoalAsync()));
        Assert.Contains("Not Set", Screen);
    }
}
