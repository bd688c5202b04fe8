/*
 * Creates the one app-wide database at startup and shows the shell. It then sets up and seeds the
 * database on a background task, so the constructor returns without waiting for it.
 */
using System.Threading.Tasks;
using Calorie_Counter.Models;

namespace Calorie_Counter
{
    public partial class App : Application
    {
        /// <summary>
        /// Static so any page can reach this single instance.
        /// </summary>
        public static CalorieDatabase Database { get; private set; }

        public App()
        {
            InitializeComponent();

            // 初始化数据库
            Database = new CalorieDatabase(System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "calories.db3"));

            MainPage = new AppShell();

            // 异步初始化数据库
            Task.Run(async () =>
            {
                try
                {
                    // Seeding runs only after setup completes. Any failure is only written to
                    // debug output, so pages can open before the database is ready.
                    await Database.InitializeAsync();
                    await Database.SeedDefaultMealsAsync();
                }
                catch (System.Exception ex)
                {
                    // 记录错误
                    System.Diagnostics.Debug.WriteLine($"数据库初始化错误: {ex.Message}");
                }
            });
        }
    }
}
