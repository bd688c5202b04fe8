using Calorie_Counter.Models;
using PhoneHost;
using Xunit;

// App.Database is static, so tests that start the app run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calorie_Counter.Tests;

/// <summary>Starts the app through PhoneHost on a database in a fresh folder.</summary>
public abstract class AppTest
{
    readonly Queue<string> answers = new();
    protected readonly List<string> Dialogs = new();
    protected readonly Phone Phone;

    protected AppTest()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
        Phone = new Phone(() => answers.Dequeue(), Dialogs.Add);
    }

    protected string Screen => Phone.Screen();

    /// <summary>Queues the answers for the dialogs that the next steps open.</summary>
    protected void Answer(params string[] texts)
    {
        foreach (var text in texts)
            answers.Enqueue(text);
    }

    protected T Get<T>(string key) where T : Element => (T)Phone.Find(key);

    protected string Text(string labelName) => Get<Label>(labelName).Text;

    /// <summary>Taps the first button with this text that follows the given text on the screen.</summary>
    protected void TapAfter(string text, string button)
    {
        var lines = Screen.Split(Environment.NewLine);
        var line = lines.Skip(Array.FindIndex(lines, l => l.Contains(text))).First(l => l.EndsWith("Button: " + button));
        Phone.Tap(line[1..line.IndexOf(']')]);
    }

    protected void AddCalories(int calories)
    {
        Phone.Type("CustomCaloriesEntry", calories.ToString());
        Phone.Tap("Add");
    }

    protected static T Db<T>(Func<CalorieDatabase, Task<T>> query) => Task.Run(() => query(App.Database)).Result;

    protected static void Log(int daysAgo, int calories) =>
        Db(db => db.SaveEntryAsync(new CalorieEntry { Calories = calories, Date = DateTime.Today.AddDays(-daysAgo) }));

    protected void SaveProfile(string gender = "Male", string activity = "Moderately active (regular exercise)")
    {
        Phone.Tab("Personal");
        Phone.Type("NameEntry", "Sam");
        Phone.Type("AgeEntry", "30");
        Phone.Type("HeightEntry", "180");
        Phone.Type("WeightEntry", "80");
        Phone.Pick("GenderPicker", gender);
        Phone.Pick("ActivityPicker", activity);
        Phone.Tap("Save Info");
    }

    protected void SetGoal(string goalType, string gender = "Male", string activity = "Moderately active (regular exercise)")
    {
        SaveProfile(gender, activity);
        Phone.Tab("Calculator");
        Phone.Pick("GoalPicker", goalType);
        Phone.Tap("Calculate");
    }
}
