/*
 * Registers the shell routes that navigation uses to open detail pages by name.
 */
namespace Calorie_Counter
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();

            // 注册详细页面路由
            Routing.RegisterRoute(nameof(CalendarPage), typeof(CalendarPage));
            // Navigation must use these exact strings; the calendar route is its class name.
            Routing.RegisterRoute("mealcategory", typeof(MealCategoryPage));
            Routing.RegisterRoute("WeightLogPage", typeof(WeightLogPage));
        }
    }
}
