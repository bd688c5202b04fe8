/*
 * Tests CalorieDatabase directly on a new SQLite file for each test, created and initialized in
 * InitializeAsync. The tests cover the current and best on-target streaks, the on-target rule for
 * each goal type, the newest meal log per meal name, one-time seeding of the default meals and
 * today's calorie total. Entries are dated relative to today.
 */
using Calorie_Counter.Models;
using Xunit;

namespace Calorie_Counter.Tests;

public class DatabaseTests : IAsyncLifetime
{
    CalorieDatabase db;

    public async Task InitializeAsync()
    {
        db = new CalorieDatabase(Path.Combine(Directory.CreateTempSubdirectory().FullName, "calories.db3"));
        await db.InitializeAsync();
    }

    public Task DisposeAsync() => Task.CompletedTask;

    Task Log(int daysAgo, int calories) =>
        db.SaveEntryAsync(new CalorieEntry { Calories = calories, Date = DateTime.Today.AddDays(-daysAgo) });

    static readonly UserGoal Loss = new() { Goal = "Weight Loss", TDEE = 2000 };

    [Fact]
    public async Task CurrentStreak_SkipsUnloggedToday_AndEndsAtAZeroOrOffTargetDay()
    {
        await Log(1, 1800);
        await Log(2, 1900);
        await Log(4, 1500);
        // Today has no entry and is skipped. Days 1 (1800) and 2 (1900) are at or under 2000, and
        // day 3 has no entry, so the streak is 2.
        Assert.Equal(2, await db.GetCurrentStreakAsync(Loss));

        // Day 2 now totals 2600, which is over 2000, so the streak stops after day 1.
        await Log(2, 700);
        Assert.Equal(1, await db.GetCurrentStreakAsync(Loss));
    }

    [Fact]
    public async Task BestStreak_RestartsAfterAGap_AndResetsOnAnOffTargetDay()
    {
        Assert.Equal(0, await db.GetBestStreakAsync(Loss));
        foreach (var day in new[] { 10, 9, 7, 6, 5, 3 })
            await Log(day, 1500);
        await Log(4, 2500);
        // Days 10 and 9 make a run of 2, and the gap at day 8 ends it. Days 7, 6 and 5 make a run
        // of 3. Day 4 at 2500 breaks the run, which leaves day 3 as a run of 1, so the best is 3.
        Assert.Equal(3, await db.GetBestStreakAsync(Loss));
    }

    /// <summary>
    /// Against 2000, Maintain accepts 2100 but not 1899, Weight Loss rejects anything over the
    /// goal, and Weight Gain rejects anything under it. With no goal, any logged day counts.
    /// </summary>
    [Theory]
    [InlineData("Maintain", 2000, 2100, 1)]
    [InlineData("Maintain", 2000, 1899, 0)]
    [InlineData("Weight Loss", 2000, 2001, 0)]
    [InlineData("Weight Gain", 2000, 1999, 0)]
    [InlineData("Weight Gain", 2000, 2500, 1)]
    [InlineData(null, 0, 5000, 1)]
    public async Task OnTargetRule_FollowsTheGoalType(string goalType, int tdee, int calories, int streak)
    {
        await Log(1, calories);
        var goal = goalType == null ? null : new UserGoal { Goal = goalType, TDEE = tdee };
        Assert.Equal(streak, await db.GetCurrentStreakAsync(goal));
    }

    [Fact]
    public async Task RecentMealLogs_AreTheNewestPerMealName_Capped()
    {
        var now = DateTime.Now;
        await db.SaveMealLogAsync(new MealLog { MealName = "Apple", Calories = 95, Date = now.AddMinutes(-3) });
        await db.SaveMealLogAsync(new MealLog { MealName = "Banana", Calories = 105, Date = now.AddMinutes(-2) });
        await db.SaveMealLogAsync(new MealLog { MealName = "Apple", Calories = 90, Date = now.AddMinutes(-1) });
        await db.SaveMealLogAsync(new MealLog { MealName = "Orange", Calories = 62, Date = now });

        var recent = await db.GetRecentMealLogsAsync(2);

        // Apple shows once, with its newer 90 kcal log, and the cap of 2 drops Banana, which is
        // older.
        Assert.Equal(new[] { "Orange", "Apple" }, recent.Select(m => m.MealName));
        Assert.Equal(90, recent[1].Calories);
    }

    [Fact]
    public async Task SeedDefaultMeals_SeedsOnce_WhileMealsExist_EvenWhenCalledTogether()
    {
        // Two calls made together and a third made later still leave exactly 21 meals.
        await Task.WhenAll(db.SeedDefaultMealsAsync(), db.SeedDefaultMealsAsync());
        await db.SeedDefaultMealsAsync();

        var meals = await db.GetMealsAsync();
        Assert.Equal(21, meals.Count);
        Assert.Equal(new[] { "Fastfood", "Fruits", "Menus", "Vegetables" },
            meals.Select(m => m.Category).Distinct().OrderBy(c => c));
        Assert.All(meals, m => Assert.False(m.IsCustom));
    }

    [Fact]
    public async Task TotalCaloriesToday_SumsOnlyToday()
    {
        await Log(0, 500);
        await Log(0, -200);
        await Log(1, 900);
        await Log(-1, 400);
        await db.SaveEntryAsync(new CalorieEntry { Calories = 100, Date = DateTime.Today.AddHours(13) });
        // Tomorrow's entry and yesterday's entry are excluded, while an entry at 13:00 today is
        // included, so the total is 500 − 200 + 100 = 400.
        Assert.Equal(400, await db.GetTotalCaloriesTodayAsync());
    }
}
