/*
 * Tests the Meals tab and a category's page: adding categories through a prompt, filtering
 * categories and meals by search text, opening a category, and adding, editing and deleting meals.
 * Each test queues the prompt and confirm answers before the tap that opens the dialog. The
 * assertions read category names, meal rows and dialog lines from the rendered screen and from the
 * database.
 */
using Xunit;

namespace Calorie_Counter.Tests;

public class MealsTests : AppTest
{
    /// <summary>
    /// Takes each line that carries the 🍽️ icon, keeps the text after its first " | ", drops the
    /// colour suffix and joins the names with commas.
    /// </summary>
    static string Categories(string screen) =>
        string.Join(",", screen.Split(Environment.NewLine).Where(l => l.Contains("🍽️")).Select(l => l.Split(" | ")[1].Split(" #")[0]));

    [Fact]
    public void AddCategory_ShowsItOnce_InOrder_AndABlankNameAddsNothing()
    {
        Phone.Tab("Meals");
        Answer("Breakfast");
        Phone.Tap("+");
        Answer("Fruits");
        Phone.Tap("+");
        Answer(" ");
        Phone.Tap("+");

        Assert.Equal("Breakfast,Fastfood,Fruits,Menus,Vegetables", Categories(Screen));
        // 23 is the 21 seeded meals plus two. The repeated Fruits still adds a meal even though
        // its name shows once, and the blank name adds none.
        Assert.Equal(23, Db(db => db.GetMealsAsync()).Count);
    }

    [Fact]
    public void Search_FiltersTheCategories_AndClearingShowsAllAgain_AndAddedOnes()
    {
        Phone.Tab("Meals");
        Phone.Type("CategorySearchBar", "fr");
        Assert.Equal("Fruits", Categories(Screen));

        Phone.Type("CategorySearchBar", "");
        Assert.Equal("Fastfood,Fruits,Menus,Vegetables", Categories(Screen));

        Answer("Soups");
        Phone.Tap("+");
        Assert.Equal("Fastfood,Fruits,Menus,Soups,Vegetables", Categories(Screen));

        Phone.Type("CategorySearchBar", "fr");
        Answer("Frozen");
        Phone.Tap("+");
        // The "fr" filter stays in place after the add, so only Frozen and Fruits show.
        Assert.Equal("Frozen,Fruits", Categories(Screen));
    }

    [Theory]
    [InlineData("Fruits", "Banana")]
    [InlineData("Fast & Good", "Example for Fast & Good")]
    public void TappingACategory_OpensItsMeals(string category, string meal)
    {
        Phone.Tab("Meals");
        Answer(category);
        Phone.Tap("+");
        Phone.Tap(category);

        var screen = Screen;
        Assert.StartsWith($"== {category} ==", screen);
        Assert.Contains($"{meal} #000000", screen);
        // A meal from another category must not appear on this category's page.
        Assert.DoesNotContain("Big Mac", screen);
    }
}

public class MealCategoryTests : AppTest
{
    public MealCategoryTests()
    {
        Phone.Tab("Meals");
        Phone.Tap("Fruits");
    }

    /// <summary>
    /// Counts the meal rows, one per line that ends in grey kcal text; Fruits starts with 5 meals.
    /// </summary>
    static int MealCount(string screen) => screen.Split(Environment.NewLine).Count(l => l.EndsWith(" kcal #8E8E93"));

    [Fact]
    public void Search_FiltersTheCategorysMeals_IgnoringCase()
    {
        Assert.Equal(5, MealCount(Screen));
        // "bAN" matches only Banana, regardless of case.
        Phone.Type("SearchBar", "bAN");
        Assert.Equal(1, MealCount(Screen));
        Assert.Contains("Banana #000000", Screen);
    }

    [Fact]
    public void AddMeal_SavesIt_AndRejectsABlankNameOrText()
    {
        // The two answers go to the name prompt and then the calories prompt.
        Answer("Kiwi", "42");
        Phone.Tap("+");
        Assert.Contains("Kiwi #000000", Screen);
        Assert.Equal("ALERT Added: Kiwi (42 kcal) saved. [OK]", Dialogs.Last());

        // The answer "!cancel" makes the prompt return null, which shows the Cancelled alert.
        // Later, "abc" for the calories shows Invalid input, so Kiwi remains the only custom meal.
        Answer("!cancel");
        Phone.Tap("+");
        Assert.StartsWith("ALERT Cancelled", Dialogs.Last());
        Answer("Pear", "abc");
        Phone.Tap("+");
        Assert.StartsWith("ALERT Invalid input", Dialogs.Last());

        Assert.Equal(new[] { "Kiwi" }, Db(db => db.GetMealsAsync()).Where(m => m.IsCustom).Select(m => m.Name));
    }

    [Fact]
    public void AddToToday_SavesAnEntryAndAMealLog()
    {
        TapAfter("Apple", "Add");

        Assert.Equal("ALERT Added: Apple added to today [OK]", Dialogs.Last());
        Assert.Equal(95, Db(db => db.GetTotalCaloriesTodayAsync()));
        Phone.Tab("Home");
        Assert.Contains("95 kcal", Text("TotalCaloriesLabel"));
        Assert.Contains("Button: Apple  95 kcal", Screen);
    }

    [Fact]
    public void Edit_SavesTheNewNameAndCalories_AndACancelChangesNothing()
    {
        Answer("Green Apple", "100");
        // Taps the first ✏️ button below Apple's row.
        TapAfter("Apple", "✏️");
        Answer("!cancel");
        TapAfter("Banana", "✏️");

        var meals = Db(db => db.GetMealsByCategoryAsync("Fruits"));
        Assert.Contains(meals, m => m.Name == "Green Apple" && m.Calories == 100);
        Assert.Contains(meals, m => m.Name == "Banana" && m.Calories == 105);
        Assert.Contains("Green Apple #000000", Screen);
    }

    [Fact]
    public void Delete_IsOnlyForCustomMeals_AndAsksFirst()
    {
        // Seeded meals have no 🗑️ button. Answering No to the confirm keeps Kiwi, Yes deletes it,
        // and the count returns to 21.
        Assert.DoesNotContain("🗑️", Screen);
        Answer("Kiwi", "42");
        Phone.Tap("+");

        Answer("No");
        TapAfter("Kiwi", "🗑️");
        Assert.Contains("Kiwi", Screen);
        Answer("Yes");
        TapAfter("Kiwi", "🗑️");

        Assert.DoesNotContain("Kiwi", Screen);
        Assert.Equal(21, Db(db => db.GetMealsAsync()).Count);
    }
}
