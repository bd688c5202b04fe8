/*
 * Maps a meal category to an SQLite table row with a name and an auto-incremented key.
 */
using SQLite;

namespace Calorie_Counter.Models
{
    public class Category
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
    }
}
