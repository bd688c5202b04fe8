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
        Assert.True(screen.IndexOf("Fastfood") < screen.IndexOf("Fruits") &&
                    screen.IndexOf("Fruits") < screen.IndexOf("Menus") &&
                    screen.IndexOf("Menus") < screen.IndexOf("Vegetables"));
    }
}

public class CalculatorTests : AppTest
{
    [Fact]
    public void Calculate_SavesAndShowsTheGoal_FromTheSavedProfile()
    {
        SetGoal("Weight Loss");

        Assert.Contains("2759 kcal (Weight Loss)", Screen);
        var goal = Db(db => db.GetUserGoalAsync());
        Assert.Equal(("Weight Loss", 2759), (goal.Goal, goal.TDEE));
    }

    [Fact]
    public void Calculate_WithoutAProfile_AsksForIt_AndSavesNothing()
    {
        Phone.Tab("Calculator");
        Phone.Pick("GoalPicker", "Maintain");
        Phone.Tap("Calculate");

        Assert.StartsWith("ALERT Missing Info", Assert.Single(Dialogs));
        Assert.Null(Db(db => db.GetUserGoalAsync()));
        Assert.Contains("Not Set", Screen);
    }
}
