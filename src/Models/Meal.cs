/*
 * Database row for a selectable meal; new meals default to custom and Uncategorized, while the
 * seeded defaults set IsCustom false.
 */
using SQLite;

namespace Calorie_Counter.Models
{
    public class Meal
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public int Calories { get; set; }
        public bool IsCustom { get; set; } = true;
        public string Category { get; set; } = "Uncategorized";
    }
}
