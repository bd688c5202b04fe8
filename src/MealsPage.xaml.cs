/*
 * Shows a searchable list of the distinct meal categories found in the app database, and opens the
 * category route when one is tapped or selected. Each time the page appears, it reloads categories
 * from all stored meals, hiding the list behind a loading indicator until the load ends. Searching
 * swaps the list's items source for a filtered copy and leaves Categories itself untouched. A new
 * category exists only once a meal carries it, so adding one saves a placeholder meal and then
 * reloads.
 */
using Microsoft.Maui.Controls;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Calorie_Counter;

public partial class MealsPage : ContentPage
{
    public Command<string> OnCategoryTappedCommand { get; }

    public ObservableCollection<string> Categories { get; } = new();
    public MealsPage()
    {
        InitializeComponent();
        OnCategoryTappedCommand = new Command<string>(OnCategoryTapped);
        // Bindings resolve against the page's own properties, such as OnCategoryTappedCommand and
        // Categories.
        BindingContext = this;
        CategoryList.ItemsSource = Categories;

    }

    private bool _categoriesLoaded;

    protected override void OnAppearing()
    {
        base.OnAppearing();
        LoadCategoriesWithIndicatorAsync();
    }

    private async Task LoadCategoriesWithIndicatorAsync()
    {
        try
        {
            LoadingIndicator.IsRunning = true;
            LoadingIndicator.IsVisible = true;
            CategoryList.IsVisible = false;
            // Blank categories are dropped, duplicates merged and the rest sorted, e.g. "Lunch", "
            // ", "Breakfast", "Lunch" gives "Breakfast", "Lunch".
            var categories = (await App.Database.GetMealsAsync())
                .Where(m => !string.IsNullOrWhiteSpace(m.Category))
                .Select(m => m.Category)
                .Distinct()
                .OrderBy(c => c)
                .ToList();
            Categories.Clear();
            foreach (var cat in categories)
                Categories.Add(cat);
            // A search in progress is applied again, so the filtered list shows the reloaded ones.
            OnCategorySearchTextChanged(CategorySearchBar, new TextChangedEventArgs(null, CategorySearchBar.Text));
            _categoriesLoaded = true;
        }
        catch (System.Exception ex)
        {
            // On failure, Categories keeps whatever it held before, and the finally block still
            // shows the list again.
            await DisplayAlert("Error", $"Failed to load categories: {ex.Message}", "OK");
        }
        finally
        {
            LoadingIndicator.IsRunning = false;
            LoadingIndicator.IsVisible = false;
            CategoryList.IsVisible = true;
        }
    }

    private async void OnCategoryTapped(string category)
    {
        System.Console.WriteLine($"[DEBUG] Category tapped: {category}");
        // Escaping keeps the name as one query value, e.g. "Fast Food" becomes "Fast%20Food".
        await Shell.Current.GoToAsync($"mealcategory?category={System.Uri.EscapeDataString(category)}");
    }

    private async void OnCategorySearchTextChanged(object sender, TextChangedEventArgs e)
    {
        // Both sides are lowercased, so "BR" matches "Breakfast".
        var filter = e.NewTextValue?.ToLower() ?? string.Empty;
        if (filter.Length == 0)
        {
            // An empty filter puts back the live collection, so later reloads show up without
            // searching again.
            CategoryList.ItemsSource = Categories;
            return;
        }
        var filtered = Categories.Where(c => c.ToLower().Contains(filter)).ToList();
        CategoryList.ItemsSource = filtered;
    }

    private async void OnCategorySelected(object sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection.FirstOrDefault() is string category)
        {
            System.Console.WriteLine($"[DEBUG] Category clicked: {category}");
            // Cleared so that picking the same category again fires a selection change.
            CategoryList.SelectedItem = null;
            await Shell.Current.GoToAsync($"mealcategory?category={System.Uri.EscapeDataString(category)}");
        }
    }


    private async void OnAddCustomCategoryClicked(object sender, System.EventArgs e)
    {
        string newCategory = await DisplayPromptAsync("New Category", "Enter category name:");
        if (string.IsNullOrWhiteSpace(newCategory)) return;

        // Create a dummy/example meal in the new category
        var exampleMeal = new Models.Meal
        {
            Name = "Example for " + newCategory,
            Calories = 0,
            IsCustom = true,
            Category = newCategory
        };
        await App.Database.SaveMealAsync(exampleMeal);
        // The reload picks up the new category because a saved meal now carries it.
        LoadCategoriesWithIndicatorAsync();
    }
}
