/*
 * Stores and queries the calorie tracker's data in one SQLite file through a single async
 * connection that every method shares. InitializeAsync has to run first so the tables exist, and
 * SeedDefaultMealsAsync can then fill an empty meal list with built-in meals. Most methods are
 * thin inserts, reads, updates and deletes, while the goal and the profile are each kept as one
 * row with Id 1. The streak methods load all calorie entries, sum them per calendar day and judge
 * each day with IsOnTarget against the saved goal.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using System;

namespace Calorie_Counter.Models
{
    public class CalorieDatabase
    {
        /// <summary>
        /// The one connection used by every method here, built on the path given to the
        /// constructor.
        /// </summary>
        private readonly SQLiteAsyncConnection _database;

        public CalorieDatabase(string dbPath)
        {
            _database = new SQLiteAsyncConnection(dbPath);
        }

        /// <summary>
        /// Creates the table for each model type if it is missing; this must finish before any read
        /// or write, or those queries hit tables that do not exist.
        /// </summary>
        public async Task InitializeAsync()
        {
            await _database.CreateTableAsync<CalorieEntry>();
            await _database.CreateTableAsync<Meal>();
            await _database.CreateTableAsync<UserGoal>();
            await _database.CreateTableAsync<UserProfile>();
            await _database.CreateTableAsync<Category>();
            await _database.CreateTableAsync<WeightEntry>();
            await _database.CreateTableAsync<MealLog>();
        }

        // App's start and the Home page both seed; one at a time, so the defaults are saved once.
        private readonly SemaphoreSlim _seedLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Inserts the built-in meals only when the meal table is completely empty, so if every
        /// meal is later deleted, the defaults come back on the next call. Meals are inserted one
        /// at a time, not in one transaction.
        /// </summary>
        public async Task SeedDefaultMealsAsync()
{
    await _seedLock.WaitAsync();
    try
    {
        var existingMeals = await GetMealsAsync();
        if (existingMeals.Count == 0)
        {
            var defaultMeals = new List<Meal>
            {
                new Meal { Name = "Big Mac", Calories = 550, IsCustom = false, Category = "Fastfood" },
                new Meal { Name = "Medium Fries", Calories = 340, IsCustom = false, Category = "Fastfood" },
                new Meal { Name = "Coca Cola (M)", Calories = 210, IsCustom = false, Category = "Fastfood" },
                new Meal { Name = "Chicken McNuggets (6 pcs)", Calories = 270, IsCustom = false, Category = "Fastfood" },
                new Meal { Name = "Cheeseburger", Calories = 300, IsCustom = false, Category = "Fastfood" },
                new Meal { Name = "McFlurry", Calories = 320, IsCustom = false, Category = "Fastfood" },
                new Meal { Name = "Apple", Calories = 95, IsCustom = false, Category = "Fruits" },
                new Meal { Name = "Banana", Calories = 105, IsCustom = false, Category = "Fruits" },
                new Meal { Name = "Orange", Calories = 62, IsCustom = false, Category = "Fruits" },
                new Meal { Name = "Grapes (100g)", Calories = 69, IsCustom = false, Category = "Fruits" },
                new Meal { Name = "Strawberries (100g)", Calories = 33, IsCustom = false, Category = "Fruits" },
                new Meal { Name = "Carrot (1 medium)", Calories = 25, IsCustom = false, Category = "Vegetables" },
                new Meal { Name = "Broccoli (100g)", Calories = 34, IsCustom = false, Category = "Vegetables" },
                new Meal { Name = "Tomato", Calories = 22, IsCustom = false, Category = "Vegetables" },
                new Meal { Name = "Cucumber (100g)", Calories = 16, IsCustom = false, Category = "Vegetables" },
                new Meal { Name = "Bell Pepper (1 medium)", Calories = 31, IsCustom = false, Category = "Vegetables" },
                new Meal { Name = "Grilled Chicken with Rice", Calories = 520, IsCustom = false, Category = "Menus" },
                new Meal { Name = "Spaghetti Bolognese", Calories = 670, IsCustom = false, Category = "Menus" },
                new Meal { Name = "Vegetable Stir Fry with Tofu", Calories = 430, IsCustom = false, Category = "Menus" },
                new Meal { Name = "Salmon with Quinoa", Calories = 600, IsCustom = false, Category = "Menus" },
                new Meal { Name = "Scrambled Eggs with Toast", Calories = 350, IsCustom = false, Category = "Menus" },
            };

            foreach (var meal in defaultMeals)
            {
                await SaveMealAsync(meal);
            }
        }
    }
    finally
    {
        // Released in finally so that a failed insert does not leave the lock held and block every
        // later seed call.
        _seedLock.Release();
    }
}

        public Task<List<CalorieEntry>> GetEntriesAsync()
        {
            return _database.Table<CalorieEntry>().ToListAsync();
        }

        public Task<List<CalorieEntry>> GetEntriesByDateAsync(DateTime date)
        {
            // Matches the whole day, from its midnight up to the next, so entries with a time part
            // are found too.
            var day = date.Date;
            var nextDay = day.AddDays(1);
            return _database.Table<CalorieEntry>().Where(e => e.Date >= day && e.Date < nextDay).ToListAsync();
        }

        public Task<int> SaveEntryAsync(CalorieEntry entry)
{
    return _database.InsertAsync(entry);
}

/// <summary>
/// Sums today's entries through the whole-day query and gives 0 when nothing is logged today.
/// </summary>
public async Task<int> GetTotalCaloriesTodayAsync()
{
    var entries = await GetEntriesByDateAsync(DateTime.Today);
    return entries.Sum(e => e.Calories);
}

        // Meal Methods
        public Task<int> SaveMealAsync(Meal meal)
        {
            return _database.InsertAsync(meal);
        }

        public Task<List<Meal>> GetMealsAsync()
        {
            return _database.Table<Meal>().ToListAsync();
        }

        public Task<int> DeleteMealAsync(Meal meal)
        {
            return _database.DeleteAsync(meal);
        }

        public Task<int> UpdateMealAsync(Meal meal)
        {
            return _database.UpdateAsync(meal);
        }

        /// <summary>
        /// Forcing Id to 1 makes InsertOrReplace overwrite the one stored goal instead of adding
        /// rows, and that is the row GetUserGoalAsync reads back, or null before any save.
        /// </summary>
        public async Task SaveUserGoalAsync(UserGoal goal)
{
    goal.Id = 1;
    await _database.InsertOrReplaceAsync(goal);
}

public async Task<UserGoal> GetUserGoalAsync()
{
    return await _database.Table<UserGoal>().Where(g => g.Id == 1).FirstOrDefaultAsync();
}

/// <summary>
/// Uses the same single-row rule as the goal, so Id 1 is overwritten on every save.
/// </summary>
public Task SaveUserProfileAsync(UserProfile profile)
{
    profile.Id = 1;
    return _database.InsertOrReplaceAsync(profile);
}

public Task<UserProfile> GetUserProfileAsync()
{
    return _database.Table<UserProfile>().Where(p => p.Id == 1).FirstOrDefaultAsync();
}

public Task<List<Meal>> GetMealsByCategoryAsync(string category)
{
    return _database.Table<Meal>().Where(m => m.Category == category).ToListAsync();
}

public Task<int> SaveWeightEntryAsync(WeightEntry entry)
{
    return _database.InsertAsync(entry);
}

public Task<List<WeightEntry>> GetWeightEntriesAsync()
{
    return _database.Table<WeightEntry>().OrderByDescending(e => e.Date).ToListAsync();
}

public Task<int> DeleteWeightEntryAsync(WeightEntry entry)
{
    return _database.DeleteAsync(entry);
}

public Task<int> SaveMealLogAsync(MealLog log)
{
    return _database.InsertAsync(log);
}

/// <summary>
/// Loads every log newest first, then keeps the first and therefore most recent log of each meal
/// name. GroupBy keeps first-seen order, so the result holds up to count distinct meals ordered by
/// latest use. Example: logs A (today), B (yesterday), A (two days ago) with count 5 give A
/// (today), B.
/// </summary>
public async Task<List<MealLog>> GetRecentMealLogsAsync(int count = 5)
{
    var logs = await _database.Table<MealLog>().OrderByDescending(m => m.Date).ToListAsync();
    return logs.GroupBy(m => m.MealName).Select(g => g.First()).Take(count).ToList();
}

/// <summary>
/// Counts consecutive on-target days walking back from today and checks at most 366 days. An empty
/// today is skipped so the streak survives until something is logged, and any earlier empty or
/// off-target day ends the count. Example with a Loss goal and TDEE 2000: today 0, yesterday 1800,
/// the day before 2100 gives 1.
/// </summary>
public async Task<int> GetCurrentStreakAsync(UserGoal goal)
{
    var entries = await GetEntriesAsync();
    var today = DateTime.Today;
    int streak = 0;

    for (int i = 0; i <= 365; i++)
    {
        var day = today.AddDays(-i);
        var dayCalories = entries.Where(e => e.Date.Date == day).Sum(e => e.Calories);

        if (dayCalories == 0)
        {
            if (i == 0) continue; // Today has no entries yet — don't break
            break;
        }

        if (IsOnTarget(dayCalories, goal)) streak++;
        else break;
    }

    return streak;
}

/// <summary>
/// Finds the longest run of on-target days over the whole history. Only days that have entries
/// appear in byDate, so one or more empty days split a run. Example: on-target days 1, 2, 3 and 5
/// give a best of 3.
/// </summary>
public async Task<int> GetBestStreakAsync(UserGoal goal)
{
    var entries = await GetEntriesAsync();
    if (!entries.Any()) return 0;

    var byDate = entries
        .GroupBy(e => e.Date.Date)
        .OrderBy(g => g.Key)
        .Select(g => (Date: g.Key, Cal: g.Sum(e => e.Calories)))
        .ToList();

    int best = 0, current = 0;
    DateTime? prev = null;

    foreach (var (date, cal) in byDate)
    {
        bool consecutive = prev.HasValue && (date - prev.Value).Days == 1;
        bool onTarget = IsOnTarget(cal, goal);

        // An on-target day extends the run if it is the first day or directly follows the previous
        // one, and restarts at 1 after a gap; an off-target day resets the run to 0.
        if (onTarget && (!prev.HasValue || consecutive))
            current++;
        else if (onTarget)
            current = 1;
        else
            current = 0;

        if (current > best) best = current;
        prev = date;
    }

    return best;
}

/// <summary>
/// With no goal or no positive TDEE, every day counts as on target. Maintain allows 100 calories
/// either way, so TDEE 2000 accepts 1900 to 2100. Goal text containing Loss needs at most TDEE, and
/// Gain needs at least TDEE; any other goal text counts as on target.
/// </summary>
private bool IsOnTarget(int calories, UserGoal goal)
{
    if (goal == null || goal.TDEE <= 0) return true;
    if (goal.Goal == "Maintain") return Math.Abs(calories - goal.TDEE) <= 100;
    if (goal.Goal.Contains("Loss")) return calories <= goal.TDEE;
    if (goal.Goal.Contains("Gain")) return calories >= goal.TDEE;
    return true;
}
    }
}
