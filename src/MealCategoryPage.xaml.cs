/*
 * Shows the meals of one category, chosen through the "category" navigation query, and lets the
 * user search, add, edit, delete or log them for today. OnAppearing loads the category from
 * App.Database once and keeps it in _allMeals, and the search box filters that cached list in
 * memory. Add, edit and delete write to the database, clear _mealsLoaded and reload, so the list
 * reflects the change.
 */
using Calorie_Counter.Models;
namespace Calorie_Counter;

[QueryProperty(nameof(Category), "category")]
public partial class MealCategoryPage : ContentPage
{
    /// <summary>
    /// Filled from the "category" query parameter and used as the page title, the database filter
    /// and the category of newly added meals.
    /// </summary>
    public string Category { get; set; } = "";
    /// <summary>
    /// The full category list as last loaded; searching filters this copy rather than querying
    /// again.
    /// </summary>
    private List<Meal> _allMeals = new();
    
    /// <summary>
    /// Stops OnAppearing from reloading on every reappearance; set only after a successful load.
    /// </summary>
    private bool _mealsLoaded = false;
    public MealCategoryPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        Title = Category;
       
        if(!_mealsLoaded)
            LoadMealsWithIndicatorAsync(); 
    }
    private async Task LoadMealsWithIndicatorAsync()
    {
        try
        {
            LoadingIndicator.IsRunning = true;
            LoadingIndicator.IsVisible = true;
            MealList.IsVisible = false;
            _allMeals = await App.Database.GetMealsByCategoryAsync(Category);
            MealList.ItemsSource = _allMeals;
            _mealsLoaded = true;
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", $"Failed to load meals: {ex.Message}", "OK");
        }
        finally
        {
            // Runs after failures too, so the list reappears and the spinner stops even when
            // loading threw; _mealsLoaded then stays false and the next appearance retries.
            MealList.IsVisible = true;
            LoadingIndicator.IsRunning = false;
            LoadingIndicator.IsVisible = false;
        }
    }
   

    private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
    {
        // Both sides are lowered for a case-insensitive match, so "egg" matches "Boiled Egg"; null
        // text becomes "", which every name contains, restoring the full list.
        var filter = e.NewTextValue?.ToLower() ?? "";
        MealList.ItemsSource = _allMeals
            .Where(m => m.Name.ToLower().Contains(filter))
            .ToList();
    }
   

    private async void OnAddMealClicked(object sender, EventArgs e)
    {
        
        string name = await DisplayPromptAsync("Add Meal", "Enter meal name:");
        if (string.IsNullOrWhiteSpace(name))
        {
            await DisplayAlert("Cancelled", "Meal name is required.", "OK");
            return;
        }

        
        string caloriesStr = await DisplayPromptAsync("Add Meal", "Enter calories:", keyboard: Keyboard.Numeric);
        // TryParse rejects null from a cancelled prompt, blank text and non-integers such as
        // "12.5".
        if (!int.TryParse(caloriesStr, out int calories))
        {
            await DisplayAlert("Invalid input", "Please enter a valid number for calories.", "OK");
            return;
        }

        var meal = new Meal
        {
            Name = name,
            Calories = calories,
            IsCustom = true,
            Category = Category 
        };

        await App.Database.SaveMealAsync(meal);
        await DisplayAlert("Added", $"{name} ({calories} kcal) saved.", "OK");
        _mealsLoaded = false;
        await LoadMealsWithIndicatorAsync();

    }

    private async void OnAddMealToTodayClicked(object sender, EventArgs e)
    {
        // The row's button carries its Meal as CommandParameter; any other sender does nothing.
        if ((sender as Button)?.CommandParameter is Meal meal)
        {
           
            var entry = new CalorieEntry
            {
                Calories = meal.Calories,
                Date = DateTime.Today
            };
            await App.Database.SaveEntryAsync(entry);
           
            var log = new MealLog
            {
                MealName = meal.Name,
                Calories = meal.Calories,
                Date = DateTime.Now
            };
            await App.Database.SaveMealLogAsync(log);

            await DisplayAlert("Added", $"{meal.Name} added to today", "OK");
        }
    }

    private async void OnEditMealClicked(object sender, EventArgs e)
    {
        if ((sender as Button)?.CommandParameter is Meal meal)
        {
            string newName = await DisplayPromptAsync("Edit Meal", "Enter new name:", initialValue: meal.Name);
            // A cancelled or blank name ends the edit silently; the meal changes only after both
            // prompts give valid input.
            if (!string.IsNullOrWhiteSpace(newName))
            {
                string newCalories = await DisplayPromptAsync("Edit Calories", "Enter new calorie count:", keyboard: Keyboard.Numeric, initialValue: meal.Calories.ToString());
                if (int.TryParse(newCalories, out int cals))
                {
                    meal.Name = newName;
                    meal.Calories = cals;
                    await App.Database.UpdateMealAsync(meal);
                    _mealsLoaded = false;
                    await LoadMealsWithIndicatorAsync();
                }
            }
        }
    }

    private async void OnDeleteMealClicked(object sender, EventArgs e)
    {
        if ((sender as Button)?.CommandParameter is Meal meal)
        {
            // True only when the user taps "Yes".
            bool confirm = await DisplayAlert("Delete", $"Are you sure you want to delete '{meal.Name}'?", "Yes", "No");
            if (confirm)
            {
                await App.Database.DeleteMealAsync(meal);
                _mealsLoaded = false;
                await LoadMealsWithIndicatorAsync();
            }
        }
    }
}
