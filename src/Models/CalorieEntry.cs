/*
 * Database row for one logged calorie amount and its date and time; DisplayColor is for display
 * only and is not stored.
 */
using System;
using SQLite;
using Microsoft.Maui.Graphics;
namespace Calorie_Counter.Models
{
    public class CalorieEntry
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int Calories { get; set; }

        public DateTime Date { get; set; }

        [Ignore]
        public Color DisplayColor { get; set; } = Colors.Black;
    }
}
